// Stand-in for the print service's data: accounts, orders and what it was sent, in memory only.
namespace PrintServer;

public class User
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool Subscribe { get; set; }
    public int Credits { get; set; }
    public HashSet<int> ClaimedGifts { get; } = new();
}

public class Order
{
    public int Id { get; set; }
    public string Owner { get; set; }
    public int ProductId { get; set; }
    public string Ref { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? SentDate { get; set; }
    public string Status { get; set; }
    /// <summary>The print job as sent, without the credentials and images.</summary>
    public string JobJson { get; set; }
    public byte[] Image { get; set; }
    public byte[] Thumb { get; set; }
}

public class Price
{
    public int Id { get; set; }
    public int Quantity { get; set; }
    public double RegularPrice { get; set; }
    public double? SalePrice { get; set; }
    public string Title { get; set; }
}

public class PrintStore
{
    /// <summary>The only gift the service hands out: one free card per account.</summary>
    public const int WelcomeGiftId = 1;

    public readonly object Lock = new();
    public Dictionary<string, User> Users { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<Order> Orders { get; } = new();
    /// <summary>Facebook token to the login of the account kept for it.</summary>
    public Dictionary<string, string> FacebookAccounts { get; } = new();
    public List<string> PasswordResets { get; } = new();
    public List<string> Logs { get; } = new();

    public List<Price> Prices { get; } = new()
    {
        new Price { Id = 11, Quantity = 1, RegularPrice = 2.99, Title = "1 card" },
        new Price { Id = 12, Quantity = 5, RegularPrice = 12.99, SalePrice = 9.99, Title = "5 cards" },
        new Price { Id = 13, Quantity = 10, RegularPrice = 22.99, Title = "10 cards" }
    };

    /// <summary>The user whose login and password match, else null; call under Lock.</summary>
    public User Find(string login, string password)
    {
        return login != null && Users.TryGetValue(login, out var user) && user.Password == password ? user : null;
    }
}
