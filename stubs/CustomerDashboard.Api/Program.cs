// Stand-in for the dashboard's backend, which can't be had here: see StandIn.cs.
CustomerDashboard.Api.StandIn.Build(args).Run();
