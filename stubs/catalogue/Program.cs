// Stand-in for catalogue.example, a server that can't be had here: serves the made-up catalogue in wwwroot/
// as static files over HTTPS. stubs/with-catalogue gives it its address and certificate.
WebApplication app = WebApplication.Create(args);
// .pat has no MIME type of its own.
app.UseStaticFiles(new StaticFileOptions { ServeUnknownFileTypes = true });
app.Run();
