// Stand-in for the HR portal: serves the app's /api routes on loopback, e.g. --urls http://127.0.0.1:5080
HrPortal.Portal.Build(args).Run();
