// Part of stubs/Server, the stand-in for the app's web server: its state and rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Server
{
    /// <summary>
    /// The studio's state and rules. Every answer is computed from the state and the request, in
    /// the shape that the app parses: a string is sent as it is, anything else as JSON.
    /// </summary>
    public class Studio
    {
        const string Pass = "Backstage Pass";
        const string Credits = "Class Credits";

        readonly Data data;
        readonly DateTime today;
        readonly List<Week> weeks = new List<Week>();
        readonly Dictionary<string, Cart> carts = new Dictionary<string, Cart>();
        readonly List<object> orders = new List<object>();
        readonly List<Prompt> prompts = new List<Prompt>();

        /// <summary>One meeting of a class, with its own id.</summary>
        class Week
        {
            public int Id;
            public Class Class;
            public int Number;
            public DateTime Date;
        }

        /// <summary>
        /// A pass prompt waiting for its answer: its ids, the weeks it booked and the pass's end
        /// before it.
        /// </summary>
        class Prompt
        {
            public int UserId;
            public string Ids;
            public List<Week> Booked;
            public DateTime? PassExpires;
        }

        class Cart
        {
            public int UserId;
            public List<Line> Lines = new List<Line>();
            public Promo Promo;
        }

        class Line
        {
            public Product Product;
            public int Quantity;
            public int Promo;
        }

        /// <summary>
        /// Each class meets weekly from its first_day, counted from today.
        /// </summary>
        public Studio(Data data, DateTime today)
        {
            this.data = data;
            this.today = DateTime.SpecifyKind(today, DateTimeKind.Unspecified);
            foreach (var c in data.classes)
                for (var number = 1; number <= c.weeks; number++)
                    weeks.Add(new Week { Id = weeks.Count + 1, Class = c, Number = number, Date = this.today.AddDays(c.first_day + 7 * (number - 1)) });
        }

        static int Int(string text) => int.TryParse(text, out var value) ? value : -1;
        static string Day(DateTime date) => date.ToString("M/dd/yy", CultureInfo.InvariantCulture);
        static string Dates(IEnumerable<Week> list) => string.Join(", ", list.Select(w => Day(w.Date)));
        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        User UserOf(string id) => data.users.Find(u => u.id == Int(id));
        Week WeekOf(string id) => weeks.Find(w => w.Id == Int(id));
        Level LevelOf(Week week) => data.levels.Find(l => l.id == week.Class.level_id);
        Cart CartOf(string token) => carts.TryGetValue(token ?? "", out var cart) ? cart : null;
        Enrolment EnrolmentOf(int userId, Week week) =>
            data.enrolments.Find(e => e.user_id == userId && e.class_id == week.Class.id && e.week == week.Number);
        bool IsOn(int userId, Week week) => EnrolmentOf(userId, week)?.status_id is 1 or 2;
        List<Week> WeeksOf(string ids) =>
            (ids ?? "").Split(',').Select(WeekOf).Where(w => w != null).OrderBy(w => w.Date).ToList();

        // Account

        public object Login(string email, string password)
        {
            var user = data.users.Find(u => Same(u.email, email) && u.password == password);
            return user == null ? "Email or Password are incorrect." : (object)new { user.id, user.admin };
        }

        public string Register(string email, string password, string firstName, string lastName)
        {
            if (new[] { email, password, firstName, lastName }.Any(string.IsNullOrWhiteSpace))
                return "Please fill in every field.";
            if (data.users.Any(u => Same(u.email, email)))
                return "That email is already registered.";
            var user = new User { id = data.users.Max(u => u.id) + 1, email = email.Trim(), password = password, first_name = firstName, last_name = lastName, picture = "" };
            data.users.Add(user);
            return "Success: " + user.id;
        }

        public object UserDetail(string id)
        {
            var u = UserOf(id);
            return u == null ? null : new { u.teacher, u.email, u.first_name, u.last_name, expires = u.pass_expires?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), u.credits_remaining };
        }

        public object Locations() => new { data = data.locations.Select(l => new { l.id, l.name, l.picture, l.obsolete }) };

        public object KioskPins(string userId)
        {
            var u = UserOf(userId);
            return (u?.admin == 1 || u?.teacher == 1 ? data.locations : new List<Location>()).Select(l => new { location_id = l.id, token = l.kiosk_pin });
        }

        // Classes

        object Row(Week w, int? status)
        {
            var level = LevelOf(w);
            var teacher = data.users.Find(u => u.id == w.Class.teacher_user_id);
            return new
            {
                class_id = w.Class.id,
                class_weeks_id = w.Id,
                date = w.Date,
                w.Class.time,
                w.Class.duration,
                level_name = level.name,
                location_name = data.locations.Find(l => l.id == w.Class.location_id).name,
                teacher.first_name,
                teacher.picture,
                has_materials = data.materials.Any(m => m.class_id == w.Class.id && m.week == w.Number) ? 1 : 0,
                level_comments = level.comments,
                level_id = level.id,
                student_status_id = status,
                w.Class.teacher_user_id,
                w.Class.location_id
            };
        }

        IEnumerable<Week> MonthOf(string month) =>
            weeks.Where(w => w.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture) == month).OrderBy(w => w.Date);

        public object ClassesByMonth(string month) => MonthOf(month).Select(w => Row(w, null));

        public object ClassHistory(string month, string userId) =>
            MonthOf(month).Select(w => (week: w, enrolment: EnrolmentOf(Int(userId), w)))
                .Where(x => x.enrolment != null).Select(x => Row(x.week, x.enrolment.status_id));

        string SignedUp(List<Week> list) => $"You have successfully signed up for the {LevelOf(list[0]).name} class: {Dates(list)}.";

        public string ClassText(string attendingIds)
        {
            prompts.RemoveAll(p => p.Ids == attendingIds);
            var list = WeeksOf(attendingIds);
            return list.Count == 0 ? "" : SignedUp(list);
        }

        /// <summary>
        /// Signs the user up for the attending weeks not yet booked, paid in this order: an active
        /// pass, credits (not for an exclusive level), then an unused pass started today; where
        /// these fall short nothing changes. Booked notAttending weeks are cancelled (status 3),
        /// and a credit spent on one comes back. A started pass waits for the user's answer: their
        /// next SignUp that sends the prompt's ids back as notAttending declines it, cancelling only
        /// the weeks it booked and leaving the pass unused again; any other ends the wait.
        /// </summary>
        public string SignUp(string attendingIds, string notAttendingIds, string userId)
        {
            var user = UserOf(userId);
            var id = user?.id ?? -1;
            var prompt = prompts.Find(p => p.UserId == id);
            prompts.Remove(prompt);
            var declined = prompt != null && string.IsNullOrEmpty(attendingIds) && notAttendingIds == prompt.Ids;
            var fresh = WeeksOf(attendingIds).Where(w => !IsOn(id, w)).ToList();
            var leaving = (declined ? prompt.Booked : WeeksOf(notAttendingIds)).Where(w => IsOn(id, w)).ToList();
            var answer = new List<string>();
            if (declined)
            {
                user.unused_passes++;
                user.pass_expires = prompt.PassExpires;
            }

            if (fresh.Count > 0)
            {
                if (user == null)
                    return "Subscription error";
                var level = LevelOf(fresh[0]);
                var paid = fresh.Where(w => user.pass_expires >= w.Date).Select(w => (week: w, product: Pass)).ToList();
                var unpaid = fresh.Where(w => !(user.pass_expires >= w.Date)).ToList();
                var credits = user.credits_remaining;
                for (; level.exclusive == 0 && unpaid.Count > 0 && credits > 0; credits--)
                {
                    paid.Add((unpaid[0], Credits));
                    unpaid.RemoveAt(0);
                }

                if (unpaid.Count == 0)
                    answer.Add(SignedUp(paid.Select(p => p.week).OrderBy(w => w.Date).ToList()));
                else if (user.unused_passes == 0)
                    return level.exclusive == 1 ? "Exclusive error" : "Subscription error";
                else
                {
                    var before = user.pass_expires;
                    user.unused_passes--;
                    user.pass_expires = today.AddMonths(1);
                    var covered = unpaid.Where(w => w.Date <= user.pass_expires).ToList();
                    paid.AddRange(covered.Select(w => (w, Pass)));
                    prompts.Add(new Prompt { UserId = id, Ids = attendingIds, Booked = paid.Select(p => p.week).ToList(), PassExpires = before });
                    answer.Add($"If approved, your existing Backstage Pass starts today and runs until {Day(user.pass_expires.Value)}, signing you up for the {level.name} class: {Dates(covered)}.");
                }

                user.credits_remaining = credits;
                foreach (var (week, product) in paid)
                {
                    var enrolment = EnrolmentOf(id, week);
                    if (enrolment == null)
                        data.enrolments.Add(enrolment = new Enrolment { user_id = id, class_id = week.Class.id, week = week.Number });
                    enrolment.status_id = 1;
                    enrolment.product = product;
                }
            }

            foreach (var enrolment in leaving.Select(w => EnrolmentOf(id, w)))
            {
                if (enrolment.product == Credits)
                    user.credits_remaining++;
                enrolment.status_id = 3;
                enrolment.product = "";
            }
            if (leaving.Count > 0)
                answer.Add($"You are no longer attending {leaving.Count} week(s) of {LevelOf(leaving[0]).name}.");
            return string.Join(" ", answer);
        }

        public object Materials(string classWeeksId)
        {
            var w = WeekOf(classWeeksId);
            return data.materials.Where(m => m.class_id == w?.Class.id && m.week == w.Number).Select(m => new { m.filepath, m.description });
        }

        public object StudentsByWeek(string classWeeksId)
        {
            var w = WeekOf(classWeeksId);
            return data.enrolments.Where(e => e.class_id == w?.Class.id && e.week == w.Number).Select(e =>
            {
                var u = data.users.Find(x => x.id == e.user_id);
                return new { student_status_id = e.status_id, expires = u.pass_expires?.ToString("yyyy-MM", CultureInfo.InvariantCulture) ?? "", u.first_name, u.last_name, u.picture, e.product, user_id = u.id };
            });
        }

        public string UpdateStudentStatus(string userId, string classWeeksId, string statusId)
        {
            var w = WeekOf(classWeeksId);
            var enrolment = w == null ? null : EnrolmentOf(Int(userId), w);
            if (enrolment != null)
                enrolment.status_id = Int(statusId);
            return "0";
        }

        // Store

        public object Categories() => new
        {
            data = data.categories.Select(c => new { c.id, c.name, c.obsolete, c.is_sellable, ProductCount = data.products.Count(p => p.product_category_id == c.id) })
        };

        public object Products() =>
            data.products.Select(p => new { p.id, p.name, p.description, p.base_price, p.picture, p.recurring, p.product_category_id });

        public string CreateCart(string token, string userId)
        {
            carts[token ?? ""] = new Cart { UserId = Int(userId) };
            return "0";
        }

        public string AddToCart(string token, string productId, string quantity, string promo)
        {
            var cart = CartOf(token);
            var product = data.products.Find(p => p.id == Int(productId));
            if (cart == null || product == null || Int(quantity) < 1)
                return "False";
            var line = cart.Lines.Find(l => l.Product == product);
            if (line == null)
                cart.Lines.Add(line = new Line { Product = product, Promo = Math.Max(0, Int(promo)) });
            line.Quantity += Int(quantity);
            return "True";
        }

        public object CartProducts(string token) => new
        {
            data = (CartOf(token)?.Lines ?? new List<Line>()).Select(l => new { l.Product.id, product = l.Product.name, price = l.Product.base_price, quantity = l.Quantity, promo_code = l.Promo })
        };

        public string UpdateCart(string token, string quantity, string productId)
        {
            if (Int(quantity) < 1)
                return "1";
            var line = CartOf(token)?.Lines.Find(l => l.Product.id == Int(productId));
            if (line != null)
                line.Quantity = Int(quantity);
            return "0";
        }

        public string RemoveProduct(string token, string productId)
        {
            CartOf(token)?.Lines.RemoveAll(l => l.Product.id == Int(productId));
            return "0";
        }

        static double Subtotal(Cart cart) => cart.Lines.Sum(l => l.Product.base_price * l.Quantity);

        /// <summary>A promo takes its amount off, never more than the subtotal.</summary>
        static double Discount(Cart cart) => cart.Promo == null ? 0 : Math.Min(cart.Promo.amount, Subtotal(cart));

        static string PromoText(Cart cart) => cart.Promo.code + "::" + Discount(cart).ToString("0.00", CultureInfo.InvariantCulture);

        public string ApplyPromo(string code, string token)
        {
            var cart = CartOf(token);
            var promo = data.promos.Find(p => Same(p.code, code));
            if (cart == null || promo == null)
                return "Invalid";
            cart.Promo = promo;
            return PromoText(cart);
        }

        public string CartPromo(string token)
        {
            var cart = CartOf(token);
            return cart?.Promo == null ? "" : PromoText(cart);
        }

        public string RemovePromo(string token)
        {
            var cart = CartOf(token);
            if (cart != null)
                cart.Promo = null;
            return "0";
        }

        /// <summary>
        /// Places the order at the cart's own total: each line grants its product's credits and
        /// passes to the cart's user, and the cart is gone.
        /// </summary>
        public object Pay(string token, string cardToken)
        {
            var cart = CartOf(token);
            if (cart == null || cart.Lines.Count == 0)
                return "Your cart is empty.";
            var total = Math.Round(Subtotal(cart) - Discount(cart), 2);
            if (total > 0 && string.IsNullOrEmpty(cardToken))
                return "The payment was not received.";
            var user = data.users.Find(u => u.id == cart.UserId);
            foreach (var line in cart.Lines.Where(l => user != null))
            {
                user.credits_remaining += line.Product.credits * line.Quantity;
                user.unused_passes += line.Product.pass * line.Quantity;
            }
            carts.Remove(token);
            var order = new { id = orders.Count + 1, total, user_id = cart.UserId, card_token = cardToken };
            orders.Add(order);
            return order;
        }
    }
}
