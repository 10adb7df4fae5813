// Stand-in for the company's dispatch server, which cannot be had here: the cabs of the roster in
// cabs.json log in, report their positions and are offered trips; the dispatcher makes trips with
// POST trips. Everything is kept in memory. --urls defaults to http://127.0.0.1:5080.
Syrenex.Server.DispatchServer.Create(args).Run();
