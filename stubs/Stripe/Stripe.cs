// Stand-in for the Stripe.net client the app was written for (the registry serves only later
// versions, without these names). A card-payment service can't be had here, so this one answers
// unpaid: it declines every card, as the service does, unless a test's own call sets
// StripeTokenService.ApproveCards; then the token id is made from the card it was given.
using System;
using System.Linq;

namespace Stripe
{
    public static class StripeConfiguration
    {
        public static string ApiKey { get; private set; }

        public static void SetApiKey(string apiKey)
        {
            ApiKey = apiKey;
        }
    }

    public class StripeCreditCardOptions
    {
        public string Number { get; set; }
        public int ExpirationYear { get; set; }
        public int ExpirationMonth { get; set; }
        public string Cvc { get; set; }
    }

    public class StripeTokenCreateOptions
    {
        public StripeCreditCardOptions Card { get; set; }
    }

    public class StripeToken
    {
        public string Id { get; set; }
    }

    public class StripeException : Exception
    {
        public StripeException(string message) : base(message)
        {
        }
    }

    public class StripeTokenService
    {
        public static bool ApproveCards { get; set; }

        public StripeToken Create(StripeTokenCreateOptions options)
        {
            if (!ApproveCards)
                throw new StripeException("Your card was declined.");
            var card = options.Card;
            var digits = new string(card.Number.Where(char.IsDigit).ToArray());
            return new StripeToken { Id = $"tok_{digits.Substring(Math.Max(0, digits.Length - 4))}_{card.ExpirationMonth:00}{card.ExpirationYear:00}" };
        }
    }
}
