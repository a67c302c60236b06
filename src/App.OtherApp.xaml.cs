/*
 * Starts the app: it applies the stored language, picks the first page from the saved user record,
 * and asks for permanent location access. OnInitialized resolves ISettingsService from the Prism
 * container, sets the language, and then navigates either to the main list or to login. OnStart
 * first awaits RAService.GetAuthDefine(), then may refresh the localized words and navigates with
 * absolute URIs. OnResume repeats only the language refresh. The settings service, CrossSettings
 * and the static GlobalWords properties are the state these methods share.
 */
using System;
using System.Reflection;
using System.Threading;
using ChatPointX.Helpers;
using ChatPointX.Models.Result;
using ChatPointX.Services.Chat;
using ChatPointX.Services.Setting;
using ChatPointX.Views;
using ChatPointX.Views.Chats;
using i18n = ChatPointX.i18n.Lang;
using Plugin.Multilingual;
using System.Globalization;
using Plugin.Settings;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using ChatPointX.DataModels;

namespace ChatPointX
{
    public partial class App : PrismApplication
    {
        public App(IPlatformInitializer initializer = null)
            : base(initializer)
        {
        }

        /// <summary>
        /// The stored language is set before any page is chosen, so the language is in place before
        /// navigation starts.
        /// </summary>
        protected override async void OnInitialized()
        {
            var _settingsService = Prism.PrismApplicationBase.Instance.Container.Resolve<ISettingsService>();
            CrossMultilingual.Current.CurrentCultureInfo = i18n.Culture;

            i18n.SetLang(_settingsService.LanguageCode);

            // Only a stored user record that is not null opens the main list; a missing key or a
            // null record leads to login.
            if (CrossSettings.Current.Contains(GlobalWords.Userinfo))
            {
                UserResult _user = CrossSettings.Current.Get<UserResult>(GlobalWords.Userinfo);

                if (_user != null)
                {
                    // The UI culture comes from the saved user's language code; a code that
                    // CultureInfo does not recognize throws here.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(_user.Language);
                    NavigationService.NavigateAsync("MainActivity?isMainList=true");
                }
                else
                {
                    NavigationService.NavigateAsync("AccountLogin");
                }
            }
            else
            {
                NavigationService.NavigateAsync("AccountLogin");
            }

            // The check runs after navigation has been started. If access is not granted and the
            // request is refused too, the app goes to login, even for a saved user.
            var location_permission = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();

            if (location_permission != Xamarin.Essentials.PermissionStatus.Granted)
            {
                var _status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();

                if (_status != Xamarin.Essentials.PermissionStatus.Granted)
                    NavigationService.NavigateAsync("AccountLogin");
            }
        }

        protected override async void OnStart()
        {
            await RAService.GetAuthDefine();

            if (CrossSettings.Current.Contains(GlobalWords.Userinfo) && (Thread.CurrentThread.CurrentUICulture !=
                new CultureInfo(Prism.PrismApplicationBase.Instance.Container.Resolve<ISettingsService>().LanguageCode)))
            {
                var _settingsService = Prism.PrismApplicationBase.Instance.Container.Resolve<ISettingsService>();
                i18n.SetLang(_settingsService.LanguageCode);

                // Each public static property of GlobalWords gets the localized string whose key
                // is that property's name, so the cached words follow the new language.
                PropertyInfo[] propertyInfos = typeof(GlobalWords).GetProperties(BindingFlags.Static | BindingFlags.Public);
                foreach (PropertyInfo itemProp in propertyInfos)
                    itemProp.SetValue(null, i18n.Get(itemProp.Name), null);
            }

            if (CrossSettings.Current.Contains(GlobalWords.Userinfo))
            {
                var _user = CrossSettings.Current.Get<UserResult>(GlobalWords.Userinfo);

                if (_user != null)
                    await NavigationService.NavigateAsync("/MainActivity?isMainList=true");
            }
            else
            {
                await NavigationService.NavigateAsync("/AccountLogin");
            }
        }

        /// <summary>
        /// Resuming runs only the language refresh from OnStart and does not navigate.
        /// </summary>
        protected override void OnResume()
        {
            if (CrossSettings.Current.Contains(GlobalWords.Userinfo) && (Thread.CurrentThread.CurrentUICulture !=
                new CultureInfo(Prism.PrismApplicationBase.Instance.Container.Resolve<ISettingsService>().LanguageCode)))
            {
                var _settingsService = Prism.PrismApplicationBase.Instance.Container.Resolve<ISettingsService>();
                i18n.SetLang(_settingsService.LanguageCode);

                PropertyInfo[] propertyInfos = typeof(GlobalWords).GetProperties(BindingFlags.Static | BindingFlags.Public);
                foreach (PropertyInfo itemProp in propertyInfos)
                    itemProp.SetValue(null, i18n.Get(itemProp.Name), null);
            }
        }
    }
}
