/*
 * Reads the device position on a repeating timer, reports it to the cab server and publishes the
 * outcome through MessagingCenter. Initializer resets both counters, creates the token, sends once
 * and starts the timer chain. Each one-shot tick awaits Send before scheduling the next tick.
 * Cancel stops the chain at its next token check.
 */
using Syrenex.Models;
using Syrenex.Services;
using Garledor;
using RestSharp.Portable;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syrenex.Helpers
{
    public class SendCurrentLocation
    {
        /// <summary>
        /// Consecutive (0,0) fixes; a nonzero fix resets it.
        /// </summary>
        public int LocationErrorsCounter;
        /// <summary>
        /// Consecutive null server replies; a non-null reply resets it.
        /// </summary>
        public int ServerConnetionErrorsCounter;
        CancellationTokenSource tokenSource;
        CancellationToken token;

        public SendCurrentLocation()
        {
        }

        /// <summary>
        /// Cancel needs this to have run first, since the token source is created here.
        /// </summary>
        public void Initializer()
        {
            LocationErrorsCounter = 0;
            ServerConnetionErrorsCounter = 0;
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            Send().ConfigureAwait(false);
            Timer(token);
        }

        void Timer(CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                Device.StartTimer(TimeSpan.FromSeconds(Generals.TimerLap), () =>
                {
                    SendLocationTask(token);
                    // Returning false makes the timer fire once; SendLocationTask schedules the
                    // next tick after its send.
                    return false;
                });
            }
        }

        async Task SendLocationTask(CancellationToken token)
        {
            if (!token.IsCancellationRequested)
            {
                await Send();
                Timer(token);
            }
        }

        public async Task Send()
        {
            // Stays empty unless a threshold is reached or the send succeeds, and is published
            // even when empty.
            string response = String.Empty;

            Generals generals = new Generals();
            var result = await generals.CurrentLocation();

            // A fix of exactly (0,0) is counted as a location failure.
            if (result[0] == 0 && result[1] == 0)
            {
                LocationErrorsCounter++;
                // Failures 1 to 3 publish an empty result; the fourth in a row and every later one
                // publish the warning.
                if (LocationErrorsCounter >= 4)
                {
                    response = "LocationWarning";
                }
            }
            else
            {
                LocationErrorsCounter = 0; //Reseting counter if no errors on location
                Location result_location = new Location();
                result_location.latitude = result[0];
                result_location.longitude = result[1];

                var response_send = await CabsService.Instance.SendCurrentLocation(result_location);

                // Null also comes back when the Cab or Company setting is empty, so that counts as
                // a server error here too.
                if (response_send == null)
                {
                    ServerConnetionErrorsCounter++;
                    if (ServerConnetionErrorsCounter >= 4)
                    {
                        response = "ServerConnectionWarning";
                    }
                }
                else
                {
                    response = "Send";
                    ServerConnetionErrorsCounter = 0; //Reseting counter if no errors on geocode
                }
            }

            MessagingCenter.Send<SendCurrentLocation, string>(this, Generals.SendCurrentLocationResult, response);
        }

        public void Cancel()
        {
            tokenSource.Cancel();
        }
    }
}
