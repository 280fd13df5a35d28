/*
 * Gives SiteAccessMenuViewModelBase a swappable MainContents view and background notifications of
 * punch operations through a SyncService created for each instance. The Notify360User overloads
 * narrow step by step: full reading details, then a user dictionary with an operation, then id and
 * code strings, and finally a Task.Run that calls SyncService.NotifyAction. Subclasses must supply
 * OnBackButtonPressed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.Components.FacialRecognition.Models;
using Obbezo.Components.FacialRecognition.Services;
using Obbezo.Components.QRScanner.ViewModels;
using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using SolviTro.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Components.FacialRecognition.ViewModels {
    public abstract class SyncedAccessViewModelBase<T> : SiteAccessMenuViewModelBase<T> where T : class, IFacialRecognitionUser {

        readonly SyncService SyncService;

        View _mainContents;

        public SyncedAccessViewModelBase(IIdentityService identityService)
            : base(identityService) {
            SyncService = new SyncService();
        }

        public View MainContents {
            get => _mainContents;
            // Only subclasses can change the shown view.
            protected set => SetProperty(ref _mainContents, value);
        }

        /// <summary>
        /// Throws when the reading or its user data or server response is null, so callers must
        /// pass a complete reading.
        /// </summary>
        protected void Notify360User(CurrentReadingDetails currentReading) {
            if (currentReading == null) {
                throw new ArgumentNullException(nameof(currentReading));
            }

            if (currentReading.userData == null) {
                throw new InvalidOperationException($"{nameof(currentReading)} does not include userDetails.");
            }

            if (currentReading.serverResponse == null) {
                throw new InvalidOperationException($"{nameof(currentReading)} does not include server result.");
            }

            // A direccion_lectura of 1 maps to Entrance; every other value maps to Exit.
            Notify360User(
                userData: currentReading.userData,
                operation: currentReading.serverResponse.direccion_lectura == 1
                    ? PunchOperation.Entrance
                    : PunchOperation.Exit
            );
        }

        protected void Notify360User(Dictionary<string, string> userData, PunchOperation operation) {
            var userId = userData.TryGetValue("ide");
            var userCode = userData.TryGetValue("cod");
            // Does nothing when either the "ide" or the "cod" value is blank.
            if (userId.IsNotNullOrWhitespace() && userCode.IsNotNullOrWhitespace()) {
                Notify360User(userId, userCode, operation);
            }
        }

        protected void Notify360User(string userId, string userCode, PunchOperation operation) {
            if (SyncService != null) {
                // The task is not awaited, so the caller returns at once and never sees a failure
                // from NotifyAction.
                Task.Run(async () => {
                    await SyncService.NotifyAction(userId, userCode, operation);
                });
            }
        }

        public abstract bool OnBackButtonPressed();
    }
}
