// Stand-in for the print service: start with --urls http://127.0.0.1:5080 (see README).
PrintServer.PrintServerApp.Build(args, new PrintServer.PrintStore()).Run();
