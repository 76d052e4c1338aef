using System;
using System.Linq;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace Example
{
    /// <summary>
    /// The host's part: create a platform's API class, log in, print the first page of what it offers.
    /// Example.exe &lt;platform&gt; &lt;url&gt; &lt;login&gt; &lt;password&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Example.exe <platform> <url> <login> <password>");
                return 2;
            }
            try
            {
                var api = Create(args[0].ToLowerInvariant(), args[1]);
                if (!api.Login(args[2], args[3]))
                {
                    Console.Error.WriteLine("Logowanie nieudane");
                    return 1;
                }
                if (api is IApiOrders orders)
                {
                    foreach (var order in orders.GetOrders(new PageQuery(), new FilterQuery(), 0).List)
                    {
                        Console.WriteLine($"Zamówienie {order.OrderId} {order.Date} {order.BillingAddress?.Name} {order.Total} {order.Currency}");
                        foreach (var product in orders.GetOrderProducts(order.OrderId, new PageQuery()).List)
                            Console.WriteLine($"  {product.Quantity} x {product.Name} {product.Price} {product.Tax}");
                    }
                }
                if (api is IApiProducts products)
                {
                    foreach (var product in products.GetProducts("", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).List)
                        Console.WriteLine($"Produkt {product.ProductId} {product.Code} {product.Name} {product.Stock} {product.Price}");
                }
                if (api is IApiInvoices invoices)
                {
                    foreach (var invoice in invoices.GetInvoices(new PageQuery(), new FilterQuery()).List)
                        Console.WriteLine($"Faktura {invoice.Number} {invoice.Date} {invoice.BillingAddress?.Name} {invoice.Total} {invoice.Currency}");
                }
                api.Logout();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        private static IApi Create(string platform, string url)
        {
            switch (platform)
            {
                case "woocommerce":
                    return new WeldeRia.MK.ECommerce.WooCommerceLegacy.WooCommerceLegacyApi { Url = url };
                case "shopify":
                    return new WeldeRia.MK.ECommerce.Shopify.ShopifyApi { Url = url };
                case "shoper":
                    return new WeldeRia.MK.ECommerce.Shoper.ShoperApi { Url = url };
                case "baselinker":
                    FixedHost.Route("https://api.baselinker.com/", url);
                    return new WeldeRia.MK.ECommerce.BaseLinker.BaseLinkerApi();
                case "apilo":
                    return new WeldeRia.MK.ECommerce.Apilo.ApiloApi { Url = url };
                case "allegro":
                    FixedHost.Route("https://api.allegro.pl", url);
                    FixedHost.Route("https://allegro.pl/auth/oauth", url);
                    return new WeldeRia.MK.ECommerce.Allegro.AllegroApi();
                case "fakturaxl":
                    return new WeldeRia.MK.ECommerce.FakturaXL.FakturaXLApi { Url = url };
                case "fakturownia":
                    return new WeldeRia.MK.ECommerce.Fakturownia.FakturowniaApi { Url = url };
            }
            throw new ArgumentException("Nieznana platforma: " + platform);
        }
    }
}
