/*
 * Keeps site details for a site access menu in a cached value that lasts five minutes and is
 * stored in Preferences. Updates fetch new data only while the device has internet access.
 * Connectivity changes set Online, which refreshes all bindings and asks for an update when the
 * cache has expired. OnAppearing subscribes to connectivity changes, and OnDisappearing, also run
 * by Dispose, unsubscribes.
 */
using System;
using System.Threading.Tasks;
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using ServiceDefinitions.Server;
using Obbezo.Infraestructure.ViewModels;
using CyneRex.Security.Identity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Components.QRScanner.ViewModels
{
    public abstract class SiteAccessMenuViewModelBase<T>: BaseViewModel, IDisposable
        where T : class, IUserIdentity
    {
        protected readonly T User;
        public readonly CachedProperty<SiteDetails> SiteDetailsStorage;

        public SiteAccessMenuViewModelBase(IIdentityService identityService)
            : base(identityService)
        {
            // The current user must be of type T. A missing service, a missing user or a user of
            // another type all throw.
            User = identityService?.CurrentUser as T ?? throw new InvalidOperationException("Unable to obtain user information.");
        
            // Site details are cached for five minutes and stored under the "SiteData" Preferences
            // key through the Load, Save and Invalidate delegates.
            SiteDetailsStorage = new CachedProperty<SiteDetails>(
                new CachedPropertyDetails<SiteDetails>
                {
                    DataFactory = UpdateData,
                    LockMode = LockMode.Wait,
                    LifeTime = TimeSpan.FromMinutes(5),
                    OnAfterUpdate = OnAfterUpdate,
                    Load = ()=>Preferences.Get("SiteData",default(string)),
                    Save = (string data)=>Preferences.Set("SiteData",data),
                    Invalidate = ()=>Preferences.Remove("SiteData")
                }
            );
            
            SiteDetailsStorage.UpdateIfExpired();
        }

        /// <summary>
        /// Disposing only unsubscribes from connectivity changes.
        /// </summary>
        public void Dispose() => OnDisappearing();

        public virtual SiteDetails Data => SiteDetailsStorage.LastKnownValue;
        
        public virtual string UserName => User?.UserName;

        public virtual string SiteSelectionCaption => Data?.texto_menu;

        /// <summary>
        /// Captured at construction, and kept current only while the connectivity handler is
        /// subscribed.
        /// </summary>
        private bool _online = Connectivity.NetworkAccess == NetworkAccess.Internet;
        public bool Online
        {
            get => _online;
            protected set
            {
                _online = value;
                NotifyAll();
                if (value)
                {
                    SiteDetailsStorage.UpdateIfExpired();
                }
            }
        }

        public virtual void OnAppearing()
        {
            // Brings Online in line with the current network state before subscribing. The handler
            // ignores its arguments, so passing nulls is enough.
            OnConnectivityChanged(null, null);
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            SiteDetailsStorage.UpdateIfExpired();
        }

        public virtual void OnDisappearing()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        private async Task<SiteDetails> UpdateData(SiteDetails current, bool forced)
        {
            try
            {
                // Offline, the current value is returned unchanged. Online, IsBusy stays set for
                // the whole fetch and is cleared in finally, even if the fetch throws.
                if (Online)
                {
                    IsBusy = true;
                    return await NotifyUser(async () => await OnUpdateData(current,forced));
                }

                return current;
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected abstract Task<SiteDetails> OnUpdateData(SiteDetails current, bool forced);
        protected virtual void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            Online = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (Online)
            {
                SiteDetailsStorage.UpdateIfExpired();
            }
        }

        protected virtual void OnAfterUpdate()
        {
            // NotifyAll is posted to the main thread, so bindings update there whichever thread
            // finished the update.
            MainThread.BeginInvokeOnMainThread(() => NotifyAll());
        }
    }
}
