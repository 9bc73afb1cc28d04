// Part of stubs/Server, the stand-in for the app's web server: the records of data.json, named
// as the file names them.
using System;
using System.Collections.Generic;

namespace Server
{
    public class User
    {
        public int id { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public int teacher { get; set; }
        public int admin { get; set; }
        public string picture { get; set; }
        public DateTime? pass_expires { get; set; }
        public int credits_remaining { get; set; }
        public int unused_passes { get; set; }
    }

    public class Location
    {
        public int id { get; set; }
        public string name { get; set; }
        public string picture { get; set; }
        public int obsolete { get; set; }
        public string kiosk_pin { get; set; }
    }

    public class Level
    {
        public int id { get; set; }
        public string name { get; set; }
        public string comments { get; set; }
        public int exclusive { get; set; }
    }

    public class Class
    {
        public int id { get; set; }
        public int level_id { get; set; }
        public int location_id { get; set; }
        public int teacher_user_id { get; set; }
        public string time { get; set; }
        public int duration { get; set; }
        public int first_day { get; set; }
        public int weeks { get; set; }
    }

    public class Material
    {
        public int class_id { get; set; }
        public int week { get; set; }
        public string description { get; set; }
        public string filepath { get; set; }
    }

    public class Enrolment
    {
        public int user_id { get; set; }
        public int class_id { get; set; }
        public int week { get; set; }
        public int status_id { get; set; }
        /// <summary>What paid for the week: "Backstage Pass", "Class Credits" or empty.</summary>
        public string product { get; set; } = "";
    }

    public class Category
    {
        public int id { get; set; }
        public string name { get; set; }
        public int obsolete { get; set; }
        public int is_sellable { get; set; }
    }

    public class Product
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double base_price { get; set; }
        public string picture { get; set; }
        public int recurring { get; set; }
        public int product_category_id { get; set; }
        public int credits { get; set; }
        public int pass { get; set; }
    }

    public class Promo
    {
        public int id { get; set; }
        public string code { get; set; }
        public double amount { get; set; }
    }

    public class Data
    {
        public List<User> users { get; set; }
        public List<Location> locations { get; set; }
        public List<Level> levels { get; set; }
        public List<Class> classes { get; set; }
        public List<Material> materials { get; set; }
        public List<Enrolment> enrolments { get; set; }
        public List<Category> categories { get; set; }
        public List<Product> products { get; set; }
        public List<Promo> promos { get; set; }
    }
}
