using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace WeldeRia.MK.SendMail.Google
{
    /// <summary>
    /// Token OAuth 2.0 konta Google do wysyłki przez Gmail API (aplikacja instalowana: logowanie w przeglądarce).
    /// Token jest zapamiętany dla skrótu zlecenia, więc przeglądarka pyta tylko za pierwszym razem.
    /// </summary>
    class TokenProvider
    {
        private const string GmailSendScope = "https://www.googleapis.com/auth/gmail.send";

        private readonly FileDataStore dataStore;
        private string login;

        public TokenProvider(string hash)
        {
            dataStore = new FileDataStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WeldeRia", "SendMail", hash ?? ""), true);
        }

        /// <summary>
        /// Token dostępu albo null, gdy użytkownik anulował lub odmówił dostępu
        /// </summary>
        public string GetAccessToken(string login, bool forceLogin)
        {
            this.login = login;
            if (forceLogin)
                ClearAccessToken();

            var initializer = new Initializer(Setting("Google.AuthorizationUrl", GoogleAuthConsts.OidcAuthorizationUrl), Setting("Google.TokenUrl", GoogleAuthConsts.OidcTokenUrl))
            {
                ClientSecrets = new ClientSecrets { ClientId = Setting("Google.ClientId", null), ClientSecret = Setting("Google.ClientSecret", null) },
                Scopes = new[] { GmailSendScope },
                DataStore = dataStore,
                LoginHint = login
            };
            try
            {
                var app = new AuthorizationCodeInstalledApp(new GoogleAuthorizationCodeFlow(initializer), new BrowserCodeReceiver());
                var credential = app.AuthorizeAsync(login, CancellationToken.None).Result;
                return credential.GetAccessTokenForRequestAsync().Result;
            }
            catch (AggregateException e) when (e.InnerException is TokenResponseException)
            {
                return null;
            }
        }

        /// <summary>
        /// Zapomina zapamiętany token: następnym razem przeglądarka zapyta znowu
        /// </summary>
        public void ClearAccessToken()
        {
            if (login != null)
                dataStore.DeleteAsync<TokenResponse>(login).Wait();
        }

        /// <summary>
        /// Odbiera kod na adresie lokalnym; stronę logowania otwiera w przeglądarce użytkownika,
        /// na Linuksie przez xdg-open, gdy środowisko (Mono) nie umie samo otworzyć adresu
        /// </summary>
        private class BrowserCodeReceiver : LocalServerCodeReceiver
        {
            protected override bool OpenBrowser(string url)
            {
                try
                {
                    if (base.OpenBrowser(url))
                        return true;
                }
                catch (Exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                }
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                    return false;
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
                return true;
            }
        }

        /// <summary>
        /// Adresy logowania i tokenu z ustawień programu
        /// </summary>
        private class Initializer : GoogleAuthorizationCodeFlow.Initializer
        {
            public Initializer(string authorizationServerUrl, string tokenServerUrl)
                : base(authorizationServerUrl, tokenServerUrl, GoogleAuthConsts.RevokeTokenUrl)
            {
            }
        }

        private static string Setting(string name, string otherwise)
        {
            var value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? otherwise : value;
        }
    }
}
