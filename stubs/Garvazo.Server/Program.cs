// Stand-in replacing the Garvazo messenger server: starts it on http://127.0.0.1:5080 unless --urls says otherwise.
Garvazo.Server.ServerApp.Build(args).Run();
