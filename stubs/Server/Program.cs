// Stand-in for the app's web server, which can't be had here: every endpoint that the app calls,
// answered from in-memory state seeded from data.json. Run: dotnet run --project stubs/Server [url]
using System;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5000");
            Console.WriteLine("Listening on " + string.Join(", ", app.Urls));
            app.WaitForShutdown();
        }

        /// <summary>
        /// Starts the server on a loopback address; with port 0 it takes a free port, which Urls
        /// then names.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add(url);
            var studio = new Studio(JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))), DateTime.Today);

            IResult Reply(Func<object> answer)
            {
                lock (studio)
                {
                    var result = answer();
                    return Results.Text(result as string ?? JsonSerializer.Serialize(result));
                }
            }
            void Get(string path, Func<Func<string, string>, object> answer) =>
                app.MapGet(path, (HttpRequest request) => Reply(() => answer(key => request.Query[key])));
            void Post(string path, Func<Func<string, string>, object> answer) =>
                app.MapPost(path, async (HttpRequest request) =>
                {
                    var form = await request.ReadFormAsync();
                    return Reply(() => answer(key => form[key]));
                });

            Post("Account/SubmitLogin", f => studio.Login(f("email"), f("password")));
            Post("Account/SubmitRegister", f => studio.Register(f("email"), f("password"), f("first_name"), f("last_name")));
            Get("Account/GetUserDetail", q => studio.UserDetail(q("id")));
            Get("Admin/LoadLocations", q => studio.Locations());
            Get("Admin/GetKioskPins", q => studio.KioskPins(q("userId")));
            Get("Class/GetClassesByMonth", q => studio.ClassesByMonth(q("month")));
            Get("Class/GetClassHistory", q => studio.ClassHistory(q("month"), q("userId")));
            Post("Class/SignUp", f => studio.SignUp(f("attendingIds"), f("notAttendingIds"), f("userId")));
            Post("Class/GetClassText", f => studio.ClassText(f("attendingIds")));
            Get("Class/GetClassMaterials", q => studio.Materials(q("classWeeksId")));
            Get("Admin/GetStudentsByWeek", q => studio.StudentsByWeek(q("classWeeksId")));
            Post("Class/UpdateStudentStatus", f => studio.UpdateStudentStatus(f("userId"), f("classWeeksId"), f("statusId")));
            Get("Admin/LoadProductCategories", q => studio.Categories());
            Get("Store/GetProducts", q => studio.Products());
            Post("Store/CreateCart", f => studio.CreateCart(f("cartToken"), f("userId")));
            Post("Store/AddToCart", f => studio.AddToCart(f("cartToken"), f("productId"), f("quantity"), f("promo")));
            Get("Store/GetCartProducts", q => studio.CartProducts(q("cartToken")));
            Post("Store/UpdateCart", f => studio.UpdateCart(f("cartToken"), f("quantity"), f("productId")));
            Post("Store/RemoveProduct", f => studio.RemoveProduct(f("cartToken"), f("productId")));
            Get("Store/ApplyPromo", q => studio.ApplyPromo(q("promo"), q("cartToken")));
            Get("Store/GetCartPromo", q => studio.CartPromo(q("cartToken")));
            Get("Store/RemovePromo", q => studio.RemovePromo(q("cartToken")));
            Post("Store/Pay", f => studio.Pay(f("cartToken"), f("token")));

            app.StartAsync().Wait();
            return app;
        }
    }
}
