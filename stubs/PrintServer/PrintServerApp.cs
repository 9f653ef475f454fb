// Stand-in for the print service: every endpoint the Account client, Synchronize and the
// program call, answered from the in-memory PrintStore. Billing always answers unpaid and the
// serial check always refuses.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;

namespace PrintServer;

/// <summary>The JSON bodies the client posts; each endpoint reads the fields it needs.</summary>
public class ApiRequest
{
    public string Login { get; set; }
    public string Pass { get; set; }
    public string Password { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool Newsletter { get; set; }
    public string NewPass { get; set; }
    public string Currency { get; set; }
    public int ProductId { get; set; }
    public int GiftId { get; set; }
    public int PriceId { get; set; }
    public string FacebookToken { get; set; }
    public string Message { get; set; }
    public string Comments { get; set; }
}

public static class PrintServerApp
{
    public static WebApplication Build(string[] args, PrintStore store)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var s = store;

        app.MapPost("/api/cards/LoginUser", (ApiRequest r) =>
        {
            lock (s.Lock) return Results.Json(s.Find(r.Login, r.Pass) != null);
        });

        app.MapPost("/api/cards/UserInfo", (HttpContext ctx, ApiRequest r) =>
        {
            lock (s.Lock)
            {
                var user = s.Find(r.Login, r.Password);
                if (user == null) return Fail(ctx, 401, "Wrong login or password");
                return Results.Json(new
                {
                    Status = 1,
                    user.FirstName,
                    user.LastName,
                    user.Email,
                    user.Credits,
                    user.Subscribe,
                    PendingCredits = 0,
                    PendingCards = 0,
                    Orders = s.Orders.Where(o => o.Owner == user.Email).Select(o => new
                    {
                        o.Id, o.ProductId, o.Ref, o.CreateDate, o.SentDate, o.Status,
                        JobUrl = $"orders/{o.Id}/job", ThumbUrl = $"orders/{o.Id}/thumb.jpg", ImageUrl = $"orders/{o.Id}/image.jpg"
                    }).ToList(),
                    RootUrl = RootUrl(ctx)
                });
            }
        });

        app.MapPost("/api/cards/RegisterUser", (HttpContext ctx, ApiRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Email) || string.IsNullOrEmpty(r.Pass))
                return Fail(ctx, 400, "Email and password are required");
            lock (s.Lock)
            {
                if (s.Users.ContainsKey(r.Email)) return Fail(ctx, 409, "This email already has an account");
                s.Users[r.Email] = new User { Email = r.Email, Password = r.Pass, FirstName = r.FirstName, LastName = r.LastName, Subscribe = r.Newsletter };
            }
            return Ok();
        });

        app.MapPost("/api/cards/EditUser", (HttpContext ctx, ApiRequest r) =>
        {
            lock (s.Lock)
            {
                var user = s.Find(r.Login, r.Pass);
                if (user == null) return Fail(ctx, 401, "Wrong login or password");
                user.FirstName = r.FirstName;
                user.LastName = r.LastName;
                user.Subscribe = r.Newsletter;
                if (!string.IsNullOrEmpty(r.NewPass)) user.Password = r.NewPass;
            }
            return Ok();
        });

        app.MapPost("/api/cards/ResetPassword", (ApiRequest r) =>
        {
            lock (s.Lock)
            {
                if (r.Login == null || !s.Users.ContainsKey(r.Login)) return Results.NotFound();
                s.PasswordResets.Add(r.Login);
            }
            return Results.Ok();
        });

        app.MapPost("/api/cards/ProductPrices", (ApiRequest r) =>
        {
            var currency = string.IsNullOrEmpty(r.Currency) ? "EUR" : r.Currency;
            lock (s.Lock)
            {
                var prices = s.Prices.Select(p => new
                {
                    p.Id, p.Quantity, p.RegularPrice, p.SalePrice, Currency = currency, p.Title, r.ProductId,
                    ProductName = "Postcard", GiftId = 0
                }).ToList();
                var user = s.Find(r.Login, r.Pass);
                if (user != null && !user.ClaimedGifts.Contains(PrintStore.WelcomeGiftId))
                    prices.Insert(0, new
                    {
                        Id = 0, Quantity = 1, RegularPrice = 0.0, SalePrice = (double?)null, Currency = currency, Title = "Free card",
                        r.ProductId, ProductName = "Postcard", GiftId = PrintStore.WelcomeGiftId
                    });
                return Results.Json(prices);
            }
        });

        app.MapPost("/api/cards/Gift", (HttpContext ctx, ApiRequest r) =>
        {
            lock (s.Lock)
            {
                var user = s.Find(r.Login, r.Pass);
                if (user == null) return Fail(ctx, 401, "Wrong login or password");
                if (r.GiftId != PrintStore.WelcomeGiftId || !user.ClaimedGifts.Add(r.GiftId))
                    return Refused("This gift is not available");
                user.Credits++;
            }
            return Ok();
        });

        app.MapPost("/api/cards/OrderPrintJob", async (HttpContext ctx) =>
        {
            var job = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync(),
                new JsonNodeOptions { PropertyNameCaseInsensitive = true }).AsObject();
            lock (s.Lock)
            {
                var user = s.Find((string)job["login"], (string)job["password"]);
                if (user == null) return Fail(ctx, 401, "Wrong login or password");
                var cards = (job["recipients"] as JsonArray)?.Count ?? (job["recipient"] != null ? 1 : 0);
                if (cards == 0) return Refused("no recipient");
                if (user.Credits < cards) return Refused("not enough credits");

                user.Credits -= cards;
                var order = new Order
                {
                    Id = s.Orders.Count + 1, Owner = user.Email, ProductId = (int?)job["productId"] ?? 0, CreateDate = DateTime.UtcNow, Status = "pending",
                    Image = Base64(job["imageData"]), Thumb = Base64(job["previewFrontData"])
                };
                order.Ref = "C" + order.Id.ToString("D6");
                foreach (var secret in new[] { "login", "password", "imageData", "previewFrontData" })
                    job.Remove(secret);
                order.JobJson = job.ToJsonString();
                s.Orders.Add(order);
                return Results.Json(new { Status = 1, PrintJobId = order.Id });
            }
        });

        app.MapGet("/orders/{id:int}/job", (int id) =>
        {
            var order = FindOrder(s, id);
            return order == null ? Results.NotFound() : Results.Content(order.JobJson, "application/json");
        });
        app.MapGet("/orders/{id:int}/thumb.jpg", (int id) => Image(FindOrder(s, id)?.Thumb));
        app.MapGet("/orders/{id:int}/image.jpg", (int id) => Image(FindOrder(s, id)?.Image));

        // What the printing house does once a card is in the mail; tests call it.
        app.MapPost("/stub/orders/{id:int}/sent", (int id) =>
        {
            lock (s.Lock)
            {
                var order = s.Orders.FirstOrDefault(o => o.Id == id);
                if (order == null) return Results.NotFound();
                order.Status = "sent";
                order.SentDate = DateTime.UtcNow;
            }
            return Results.Ok();
        });

        app.MapPost("/api/cards/PayPalExpressCheckout", (HttpContext ctx, ApiRequest r) =>
        {
            lock (s.Lock)
            {
                if (s.Find(r.Login, r.Pass) == null) return Fail(ctx, 401, "Wrong login or password");
                if (s.Prices.All(p => p.Id != r.PriceId)) return Refused("unknown price");
            }
            return Results.Json(new { Status = 1, Url = $"{RootUrl(ctx)}stub/checkout/{r.PriceId}" });
        });
        app.MapGet("/stub/checkout/{priceId:int}", (int priceId) => Results.Content(
            "<html><body><p>Payment is not available from the stand-in print service: nothing is charged and no credit is added.</p>" +
            "<p><a href=\"/backend/PayPalResponse/Cancel\">Back to the app</a></p></body></html>", "text/html"));
        app.MapGet("/backend/PayPalResponse/Cancel", () => Results.Content("<html><body>Cancelled</body></html>", "text/html"));
        app.MapPost("/api/cards/NotifyPayment", () => Refused("payment not received"));

        app.MapPost("/api/cards/CheckSerial", () => Results.Json(false));
        app.MapPost("/api/cards/CreditSerial", () => Refused("serial number refused"));

        app.MapPost("/api/cards/FbLogin", (ApiRequest r) =>
        {
            if (string.IsNullOrEmpty(r.FacebookToken)) return Refused("no Facebook token");
            lock (s.Lock)
            {
                if (!s.FacebookAccounts.TryGetValue(r.FacebookToken, out var login))
                {
                    login = $"fb{s.FacebookAccounts.Count + 1}@facebook.example";
                    s.FacebookAccounts[r.FacebookToken] = login;
                    s.Users[login] = new User { Email = login, Password = Guid.NewGuid().ToString("N") };
                }
                return Results.Json(new { Status = 1, login, password = s.Users[login].Password });
            }
        });

        // The stand-in Facebook sign-in dialog that stubs/Facebook sends the browser to.
        app.MapGet("/stub/facebook/dialog", (string redirect_uri) =>
        {
            if (string.IsNullOrEmpty(redirect_uri)) return Results.BadRequest();
            var code = Guid.NewGuid().ToString("N");
            var cancel = Uri.EscapeDataString("The user cancelled the sign-in");
            return Results.Content(
                "<html><body><p>Stand-in Facebook sign-in: no Facebook account is used.</p>" +
                $"<p><a href=\"{WebUtility.HtmlEncode($"{redirect_uri}?code={code}")}\">Continue</a></p>" +
                $"<p><a href=\"{WebUtility.HtmlEncode($"{redirect_uri}?error=access_denied&error_description={cancel}")}\">Cancel</a></p></body></html>",
                "text/html");
        });

        app.MapPost("/api/cards/log", (ApiRequest r) =>
        {
            lock (s.Lock) s.Logs.Add($"{r.Login}: {r.Message} {r.Comments}");
            return Results.Ok();
        });

        return app;
    }

    private static string RootUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/";

    private static IResult Ok() => Results.Json(new { Status = 1 });

    private static IResult Refused(string message) => Results.Json(new { Status = 0, ErrMessage = message });

    /// <summary>An HTTP error whose reason phrase carries the message, as the client shows it.</summary>
    private static IResult Fail(HttpContext ctx, int status, string message)
    {
        ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = message;
        return Results.StatusCode(status);
    }

    private static Order FindOrder(PrintStore s, int id)
    {
        lock (s.Lock) return s.Orders.FirstOrDefault(o => o.Id == id);
    }

    private static IResult Image(byte[] data) => data == null ? Results.NotFound() : Results.File(data, "image/jpeg");

    private static byte[] Base64(JsonNode node) => string.IsNullOrEmpty((string)node) ? null : Convert.FromBase64String((string)node);
}
