// Stand-in for the company's dispatch server: its API as the app's services call it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Syrenex.Server
{
    public class Cab
    {
        public string Number { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }
        public bool LoggedIn { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public class Geolocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Trip
    {
        public string Id { get; set; }
        public string Pickup { get; set; }
        public string Notes { get; set; }
        public DateTime PickupAt { get; set; }
        public Geolocation Geolocation { get; set; }
        public string Phone { get; set; }
        /// <summary>waiting, offered, assigned, no_show or finished.</summary>
        public string Status { get; set; } = "waiting";
        public string OfferedTo { get; set; }
        public string Cab { get; set; }
        public List<string> DeclinedBy { get; set; } = new List<string>();
        public List<int> Codes { get; set; } = new List<int>();
        public float? ReportedFare { get; set; }
        public int? Rating { get; set; }
    }

    /// <summary>What the app and the dispatcher send; each call uses its own fields.</summary>
    public class Call
    {
        public string Company { get; set; }
        public string Cab { get; set; }
        public string Id { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public int Code { get; set; }
        public float ReportedFare { get; set; }
        public int Rating { get; set; }
        public string Pickup { get; set; }
        public string Notes { get; set; }
        public DateTime PickupAt { get; set; }
        public string Phone { get; set; }
    }

    public class DispatchServer
    {
        readonly object gate = new object();

        public Dictionary<string, Cab> Cabs { get; }
        public List<Trip> Trips { get; } = new List<Trip>();

        public DispatchServer(string roster)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Cabs = JsonSerializer.Deserialize<List<Cab>>(File.ReadAllText(roster), options).ToDictionary(c => c.Number);
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
            builder.Services.AddSingleton(new DispatchServer(Path.Combine(AppContext.BaseDirectory, "cabs.json")));
            var app = builder.Build();
            var server = app.Services.GetRequiredService<DispatchServer>();
            app.MapPost("/cabs/login", (Call c) => server.Run(() => server.Login(c)));
            app.MapDelete("/cabs/logout", ([FromBody] Call c) => server.Run(() => server.Logout(c)));
            app.MapPut("/cabs/geocode", (Call c) => server.Run(() => server.Geocode(c)));
            app.MapGet("/cabs/next_trip", (string company, string cab) => server.Run(() => server.NextTrip(cab)));
            app.MapPost("/trips", (Call c) => server.Run(() => server.CreateTrip(c)));
            app.MapGet("/trips", () => server.Run(() => server.Trips.ToList()));
            app.MapPut("/trips/accept", (Call c) => server.Run(() => server.Accept(c)));
            app.MapPut("/trips/decline", (Call c) => server.Run(() => server.Decline(c)));
            app.MapPut("/trips/code", (Call c) => server.Run(() => server.Code(c)));
            app.MapPut("/trips/client_dropped", (Call c) => server.Run(() => server.ClientDropped(c)));
            return app;
        }

        T Run<T>(Func<T> call)
        {
            lock (gate)
                return call();
        }

        static object Result(bool success) => new { success };

        static void Log(string message) => Console.WriteLine("[server] " + message);

        Cab LoggedIn(string number) => number != null && Cabs.TryGetValue(number, out var cab) && cab.LoggedIn ? cab : null;

        bool Busy(Cab cab) => Trips.Any(t => (t.Status == "offered" && t.OfferedTo == cab.Number) || (t.Status == "assigned" && t.Cab == cab.Number));

        /// <summary>
        /// Offers the trip to the free logged-in cab nearest its pickup by the reported positions,
        /// else to the first free one; cabs that declined it are passed over.
        /// </summary>
        void Offer(Trip trip)
        {
            var free = Cabs.Values.Where(c => c.LoggedIn && !Busy(c) && !trip.DeclinedBy.Contains(c.Number)).ToList();
            var nearest = trip.Geolocation == null ? null : free.Where(c => c.Latitude != null)
                .OrderBy(c => Math.Pow(c.Latitude.Value - trip.Geolocation.Latitude, 2) + Math.Pow((c.Longitude.Value - trip.Geolocation.Longitude) * Math.Cos(trip.Geolocation.Latitude * Math.PI / 180), 2))
                .FirstOrDefault();
            var cab = nearest ?? free.FirstOrDefault();
            trip.OfferedTo = cab?.Number;
            trip.Status = cab == null ? "waiting" : "offered";
            Log("trip " + trip.Id + (cab == null ? " waits for a free cab" : " offered to cab " + cab.Number));
        }

        object Login(Call c)
        {
            if (c.Cab == null || !Cabs.TryGetValue(c.Cab, out var cab))
                return Result(false);
            cab.LoggedIn = true;
            Log("cab " + cab.Number + " logged in");
            return new { success = true, push_id = "cab-" + cab.Number };
        }

        object Logout(Call c)
        {
            var cab = LoggedIn(c.Cab);
            if (cab == null)
                return Result(false);
            cab.LoggedIn = false;
            Log("cab " + cab.Number + " logged out");
            foreach (var trip in Trips.Where(t => t.Status == "offered" && t.OfferedTo == cab.Number))
                Offer(trip);
            return Result(true);
        }

        object Geocode(Call c)
        {
            var cab = LoggedIn(c.Cab);
            if (cab == null || c.Latitude == null || c.Longitude == null)
                return Result(false);
            cab.Latitude = c.Latitude;
            cab.Longitude = c.Longitude;
            return Result(true);
        }

        object NextTrip(string number)
        {
            var cab = LoggedIn(number);
            if (cab == null)
                return Result(false);
            foreach (var waiting in Trips.Where(t => t.Status == "waiting"))
                Offer(waiting);
            var trip = Trips.FirstOrDefault(t => t.Status == "offered" && t.OfferedTo == cab.Number);
            return new { success = true, trip_assigned = trip != null, trip };
        }

        object CreateTrip(Call c)
        {
            var trip = new Trip
            {
                Id = (Trips.Count + 1).ToString(),
                Pickup = c.Pickup,
                Notes = c.Notes,
                PickupAt = c.PickupAt,
                Phone = c.Phone,
                Geolocation = c.Latitude == null || c.Longitude == null ? null : new Geolocation { Latitude = c.Latitude.Value, Longitude = c.Longitude.Value }
            };
            Trips.Add(trip);
            Offer(trip);
            return new { success = true, trip };
        }

        /// <summary>trip_assigned is true when the trip is no longer this cab's to take.</summary>
        object Accept(Call c)
        {
            var cab = LoggedIn(c.Cab);
            var trip = Trips.FirstOrDefault(t => t.Id == c.Id);
            if (cab == null || trip == null)
                return Result(false);
            if (trip.Status == "offered" && trip.OfferedTo == cab.Number)
            {
                trip.Status = "assigned";
                trip.Cab = cab.Number;
                Log("trip " + trip.Id + " accepted by cab " + cab.Number);
            }
            return new { success = true, trip_assigned = !(trip.Status == "assigned" && trip.Cab == cab.Number) };
        }

        object Decline(Call c)
        {
            var cab = LoggedIn(c.Cab);
            var trip = Trips.FirstOrDefault(t => t.Id == c.Id);
            if (cab == null || trip == null)
                return Result(false);
            if (trip.Status == "offered" && trip.OfferedTo == cab.Number)
            {
                Log("trip " + trip.Id + " declined by cab " + cab.Number);
                trip.DeclinedBy.Add(cab.Number);
                Offer(trip);
            }
            return Result(true);
        }

        Trip Held(Call c)
        {
            var cab = LoggedIn(c.Cab);
            return Trips.FirstOrDefault(t => t.Id == c.Id && t.Status == "assigned" && cab != null && t.Cab == cab.Number);
        }

        object Code(Call c)
        {
            var trip = Held(c);
            if (trip == null)
                return Result(false);
            trip.Codes.Add(c.Code);
            if (c.Code == 1011)
                trip.Status = "no_show";
            Log("trip " + trip.Id + " code " + c.Code);
            return Result(true);
        }

        object ClientDropped(Call c)
        {
            var trip = Held(c);
            if (trip == null)
                return Result(false);
            trip.Status = "finished";
            trip.ReportedFare = c.ReportedFare;
            trip.Rating = c.Rating;
            Log("trip " + trip.Id + " finished: fare " + c.ReportedFare + ", rating " + c.Rating);
            return Result(true);
        }
    }
}
