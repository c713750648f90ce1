// Stand-in for the HR portal REST API of SELDERIA del Perú: every /api route the app calls, doing the work for
// real on data seeded from Data/ (JSON and small PDF files). Writes stay in memory, uploads in a folder.
// Settings: --Data DIR (seed folder, default Data beside the program), --Uploads DIR, --urls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELDERIA.Common.Entities;

namespace HrPortal
{
    public class PortalStore
    {
        public int VersionMinima;
        public List<SysUsuario> Usuarios;
        public Dictionary<int, List<Boleta>> Boletas;
        public Dictionary<int, List<Papeleta>> Papeletas;
        public Dictionary<string, Dictionary<int, List<Comunicado>>> Documentos;
        public Dictionary<string, JArray> Catalogos;
        public string Files, Uploads;

        public readonly Dictionary<string, (int User, string Blob)> Sesiones = new();
        public readonly Dictionary<(int User, DateTime Day), int> Fallidos = new();
        public readonly List<SysLogAcceso> LogAcceso = new();
        public readonly List<SysLogFormulario> LogFormulario = new();
        public readonly List<Sugerencia> Sugerencias = new();
        public readonly List<Postulante> Postulantes = new();
        public readonly List<PostulanteDocumento> PostulanteDocumentos = new();
        public readonly List<PostulanteSalud> PostulanteSalud = new();
        public readonly List<SysLogAcceso> LogPostulante = new();
        public readonly List<string> Archivos = new();

        public static PortalStore Load(string data, string uploads)
        {
            T Read<T>(string file) => JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(data, file)));
            return new PortalStore
            {
                VersionMinima = Read<JObject>("sys.json").Value<int>("nVersionMinima"),
                Usuarios = Read<List<SysUsuario>>("usuarios.json"),
                Boletas = Read<Dictionary<int, List<Boleta>>>("boletas.json"),
                Papeletas = Read<Dictionary<int, List<Papeleta>>>("papeletas.json"),
                Documentos = Read<Dictionary<string, Dictionary<int, List<Comunicado>>>>("documentos.json"),
                Catalogos = Read<Dictionary<string, JArray>>("catalogos.json"),
                Files = Path.Combine(data, "files"),
                Uploads = uploads
            };
        }
    }

    public static class Portal
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var data = builder.Configuration["Data"] ?? Path.Combine(AppContext.BaseDirectory, "Data");
            var uploads = builder.Configuration["Uploads"] ?? Path.Combine(Path.GetTempPath(), "hrportal-uploads");
            var store = PortalStore.Load(data, uploads);
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var api = app.MapGroup("/api");
            Map(api, store);
            return app;
        }

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        private static async Task<T> Body<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static void Map(RouteGroupBuilder api, PortalStore s)
        {
            // the token's user, from "bearer <access_token>"
            SysUsuario User(HttpRequest r)
            {
                var auth = r.Headers.Authorization.ToString().Split(' ', 2);
                lock (s) return auth.Length == 2 && auth[0].Equals("bearer", StringComparison.OrdinalIgnoreCase) && s.Sesiones.TryGetValue(auth[1], out var session)
                    ? s.Usuarios.First(u => u.nId == session.User) : null;
            }
            int Add<T>(List<T> list, T item) { lock (s) { list.Add(item); return list.Count; } }

            api.MapGet("/Sys", () => Json(s.VersionMinima));

            api.MapPost("/SysUsuario/Login", async (HttpRequest r) =>
            {
                var req = await Body<SysUsuario>(r);
                lock (s)
                {
                    var user = s.Usuarios.FirstOrDefault(u => u.cCodUsuario == req.cCodUsuario);
                    if (user == null) return Json(new TokenResponse { Codigo = 0 });
                    var day = (user.nId, DateTime.Today);
                    s.Fallidos.TryGetValue(day, out var fallidos);
                    if (fallidos >= 3) return Json(new TokenResponse { Codigo = -2 });
                    if (user.cContrasena != req.cContrasena)
                    {
                        s.Fallidos[day] = fallidos + 1;
                        return Json(new TokenResponse { Codigo = 0 });
                    }
                    var token = new TokenResponse { Codigo = user.nId, Token = Guid.NewGuid().ToString("N"), TokenBlob = Guid.NewGuid().ToString("N"), Expires = DateTime.Now.AddDays(1) };
                    s.Sesiones[token.Token] = (user.nId, token.TokenBlob);
                    return Json(token);
                }
            });

            api.MapGet("/SysUsuario/{id:int}", (int id, HttpRequest r) =>
            {
                var user = User(r);
                if (user == null || user.nId != id) return Results.Unauthorized();
                return Json(new SysUsuario
                {
                    nId = user.nId, cCodUsuario = user.cCodUsuario, nIdEmpresa = user.nIdEmpresa, bCambContrasena = user.bCambContrasena,
                    cNroDoc = user.cNroDoc, cNomCompleto = user.cNomCompleto, cNomLetras = user.cNomLetras, nIdPlanilla = user.nIdPlanilla,
                    cDesPlanilla = user.cDesPlanilla, nIdTrabajador = user.nIdTrabajador, nIdTrabPlanilla = user.nIdTrabPlanilla
                });
            });

            api.MapPut("/SysUsuario/Login/Contrasena", async (HttpRequest r) =>
            {
                var user = User(r);
                var req = await Body<SysUsuario>(r);
                if (user == null || user.nId != req.nId) return Results.Unauthorized();
                lock (s)
                {
                    user.cContrasena = req.cContrasena;
                    user.bCambContrasena = false;
                }
                return Json(1);
            });

            api.MapPost("/SysUsuario/SysLogAcceso", async (HttpRequest r) =>
                User(r) == null ? Results.Unauthorized() : Json(Add(s.LogAcceso, await Body<SysLogAcceso>(r))));
            api.MapPost("/SysUsuario/SysLogFormulario", async (HttpRequest r) =>
                User(r) == null ? Results.Unauthorized() : Json(Add(s.LogFormulario, await Body<SysLogFormulario>(r))));

            api.MapGet("/Planilla/Boleta", (HttpRequest r) =>
                User(r) is { } u ? Json(s.Boletas.GetValueOrDefault(u.nId, new List<Boleta>())) : Results.Unauthorized());
            api.MapGet("/Papeleta", (HttpRequest r) =>
                User(r) is { } u ? Json(s.Papeletas.GetValueOrDefault(u.nId, new List<Papeleta>())) : Results.Unauthorized());
            foreach (var tipo in new[] { "Comunicado", "Politica", "Reglamento", "Manual" })
                api.MapGet("/Planilla/" + tipo, (HttpRequest r) =>
                    User(r) is { } u ? Json(s.Documentos[tipo].GetValueOrDefault(u.nIdPlanilla, new List<Comunicado>())) : Results.Unauthorized());

            // signatures: only on the token user's own boletas and papeletas
            void Firmas<T>(string name, Func<SysUsuario, List<T>> mine, Func<T, int> id, Func<T, string> firma, Action<T, string> firmar)
            {
                api.MapPost("/" + name + "/FirmaVerificar", async (HttpRequest r) =>
                {
                    var user = User(r);
                    if (user == null) return Results.Unauthorized();
                    var req = await Body<JObject>(r);
                    var doc = mine(user).FirstOrDefault(d => id(d) == req.Value<int>("nId"));
                    return Json(doc != null && !string.IsNullOrEmpty(firma(doc)) ? 1 : 0);
                });
                api.MapPut("/" + name + "/ActualizarFirma", async (HttpRequest r) =>
                {
                    var user = User(r);
                    if (user == null) return Results.Unauthorized();
                    var req = await Body<JObject>(r);
                    var doc = mine(user).FirstOrDefault(d => id(d) == req.Value<int>("nId"));
                    if (doc == null || string.IsNullOrEmpty(req.Value<string>("cFirma"))) return Json(0);
                    lock (s) firmar(doc, req.Value<string>("cFirma"));
                    return Json(1);
                });
            }
            Firmas<Boleta>("Boleta", u => s.Boletas.GetValueOrDefault(u.nId, new List<Boleta>()), b => b.nId, b => b.cFirma, (b, f) => b.cFirma = f);
            Firmas<Papeleta>("Papeleta", u => s.Papeletas.GetValueOrDefault(u.nId, new List<Papeleta>()), p => p.nId, p => p.cFirma, (p, f) => p.cFirma = f);

            api.MapGet("/Contenedor/{container}/{**path}", (string container, string path, HttpRequest r) =>
            {
                var user = User(r);
                if (user == null) return Results.Unauthorized();
                string blob;
                lock (s) blob = s.Sesiones[r.Headers.Authorization.ToString().Split(' ', 2)[1]].Blob;
                var file = Path.GetFullPath(Path.Combine(s.Files, container, path));
                if ((string)r.Query["Clave1"] != blob || !file.StartsWith(Path.GetFullPath(s.Files)) || !File.Exists(file)) return Results.NotFound();
                return Results.Bytes(File.ReadAllBytes(file), "application/pdf");
            });

            api.MapGet("/Sugerencia/SugerenciaTipo", (HttpRequest r) => User(r) == null ? Results.Unauthorized() : Json(s.Catalogos["Sugerencia/SugerenciaTipo"]));
            api.MapPost("/Sugerencia/Sugerencia", async (HttpRequest r) =>
                User(r) == null ? Results.Unauthorized() : Json(Add(s.Sugerencias, await Body<Sugerencia>(r))));

            foreach (var catalogo in new[] { "Ubigeo", "Via", "Zona", "Nacionalidad", "Postulante/Areas", "Postulante/Comunicacion", "SitEducativa",
                "TipoInstitucion", "RegEducativo", "PaisEmisorDocumento", "TipoDocumento", "EstadoCivil", "Sucursal" })
                api.MapGet("/" + catalogo, () => Json(s.Catalogos[catalogo]));
            api.MapGet("/Constante/Constantes", (int pSubCodConstante) =>
                s.Catalogos.TryGetValue("Constante/" + pSubCodConstante, out var list) ? Json(list) : Json(new JArray()));

            // a sede that admits only active or resting staff takes no one whose document is no employee's
            api.MapPost("/Postulante", async (HttpRequest r) =>
            {
                var p = await Body<Postulante>(r);
                var sede = s.Catalogos["Sucursal"].FirstOrDefault(x => (string)x["cDesSucursal"] == p.cDesSucursal);
                if (sede != null && (bool?)sede["bSoloPersonal"] == true && !s.Usuarios.Any(u => u.cNroDoc == p.cNumTipDocumento)) return Json(-2);
                return Json(Add(s.Postulantes, p));
            });

            api.MapPost("/ContenedorP/iqfapp-postulante-imagen/{carpeta}", async (string carpeta, HttpRequest r) =>
            {
                var file = (await r.ReadFormAsync()).Files["file"];
                if (file == null) return Results.BadRequest();
                var folder = Path.Combine(s.Uploads, carpeta);
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, Path.GetFileName(file.FileName));
                using (var target = File.Create(path)) await file.CopyToAsync(target);
                return Json(Add(s.Archivos, path));
            });

            bool Registrado(string documento) { lock (s) return s.Postulantes.Any(p => p.cNumTipDocumento == documento); }
            api.MapPost("/Postulante/Documento", async (HttpRequest r) =>
            {
                var d = await Body<PostulanteDocumento>(r);
                return Json(Registrado(d.cNumTipDocumento) ? Add(s.PostulanteDocumentos, d) : -2);
            });
            api.MapPost("/Postulante/Salud", async (HttpRequest r) =>
            {
                var d = await Body<PostulanteSalud>(r);
                return Json(Registrado(d.cNumTipDocumento) ? Add(s.PostulanteSalud, d) : -2);
            });
            api.MapPost("/Postulante/SysLogPostulante", async (HttpRequest r) => Json(Add(s.LogPostulante, await Body<SysLogAcceso>(r))));
        }
    }
}
