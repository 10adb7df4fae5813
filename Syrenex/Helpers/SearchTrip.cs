/*
 * Polls the cab service for a trip assignment. When a trip is assigned while Settings.Active is
 * "False", it replaces the app's main page with a ConfirmationPage for that trip. Initializer
 * sends one request at once and starts a chain of one-shot timers. Each timer tick awaits Send
 * before it schedules the next tick, so ticks never overlap one another. Cancel only stops further
 * ticks from being scheduled.
 */
namespace Syrenex.Helpers
{
    using Syrenex.Models;
    using Syrenex.Pages;
    using Syrenex.Services;
    using Garledor;
    using System;    
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class SearchTrip
    {
        public int ServerConnetionErrorsCounter;

        CancellationTokenSource tokenSource;
        CancellationToken token;

        public SearchTrip() { }

        public void Initializer()
        {
            this.ServerConnetionErrorsCounter = 0;
            this.tokenSource = new CancellationTokenSource();
            this.token = tokenSource.Token;
            Send().ConfigureAwait(false);
            Timer(token);
        }

        private void Timer(CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                Device.StartTimer(new TimeSpan(0, 0, Generals.TimerLap), () =>
                {
                    Search(token);
                    // Returning false makes each timer fire only once. Search re-arms it after
                    // Send finishes, so the gap between requests is TimerLap plus the request's
                    // own duration.
                    return false;
                });
            }
        }

        private async Task Search(CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                await Send();
                Timer(token);
            }
        }

        public async Task Send()
        {
            var response = await RESTService<CabsService, Response>.Instance.SearchTrip();

            if (response != null)
            {
                this.ServerConnetionErrorsCounter = 0; //Reseting counter if no errors on search
                NewTripHandler(response);
            }
            else
            {
                this.ServerConnetionErrorsCounter++;
                // From the fourth failure in a row onward every further failure sends the warning
                // again.
                if (this.ServerConnetionErrorsCounter >= 4)
                {
                    // This branch runs only when response is null, so the payload's response entry
                    // is always null.
                    MessagingCenter.Send(this, Generals.SearchTripResult, new Dictionary<string, object> { { "message", "ServerConnectionWarning" }, { "response", response } });
                }
            }
        }

        public void NewTripHandler(Response response)
        {
            // All five conditions must hold. A failed, unassigned or trip-less response, or any
            // Settings.Active value other than the string "False", leaves the page unchanged.
            if (response != null && response.trip != null && response.success && response.trip_assigned && Settings.Active == "False")
            {
                App.Args = null; // We clean the static variable, it's possible this view is reopened after app minimized.
                
                Application.Current.MainPage = new ConfirmationPage(response.trip);
            }
        }

        public void Cancel()
        {
            // Initializer must run first, since tokenSource is created there. A request already in
            // flight still completes and may still switch the page.
            this.tokenSource.Cancel();
        }
    }
}
