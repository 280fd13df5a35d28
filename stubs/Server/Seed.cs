// Stands in for the backend's database: seed.json (next to Server.dll) is read afresh on each
// start. What it holds:
//   users (name / password, role "tam", menu key, mode):
//     kiosco.qr     / qr1234     role 1, site S1, QR mode            (MNX-QR)
//     kiosco.foto   / foto1234   role 1, site S1, QR + photo ("foto") (MNX-QRF)
//     kiosco.rek    / rek1234    role 1, site S2, facial mode ("rek") (MNX-REK)
//     control.obras / obras1234  role 0, sites S1 and S2             (MNX-OBRAS)
//     mgarcia       / mg1234     role 2, companies E1 (cod M3001) and E2 (cod M3002) (MNX-FICHAJE)
//   sites and their workers (cod = QR badge text):
//     S1 "Obra Calle Mayor 12": Q1001 Ana López, Q1002 Jorge Martín, Q1003 Luis Pérez (documents
//        expired: may leave, may not enter), Q1004 Sara Núñez
//     S2 "Nave Polígono Sur" (rek, temp 37.5): R2001 Elena Castro, R2002 Pablo Ortega
//   No face is registered at start: subir_foto_rek registers one, and reconocer_rostro recognizes
//   a photo with the same bytes.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Server
{
    internal class Seed
    {
        public Dictionary<string, string> Tipodocs { get; set; }
        public Dictionary<string, string> Estadosdocs { get; set; }
        public JsonObject AutoUpdate { get; set; }
        public List<SeedCompany> Companies { get; set; }
        public List<SeedSite> Sites { get; set; }
        public List<SeedUser> Users { get; set; }

        public static Seed Load(string path)
            => JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }

    internal class SeedCompany
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    internal class SeedSite
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Rek { get; set; }
        public double? Temp { get; set; }
        public bool Temp_obligatoria { get; set; }
        public List<Dictionary<string, string>> Groups { get; set; }
        public List<Dictionary<string, string>> Workers { get; set; }
    }

    internal class SeedUser
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public int Tam { get; set; }
        public string Suj { get; set; }
        public string Ide { get; set; }
        public List<string> Sites { get; set; } = new();
        public List<Dictionary<string, string>> Companies { get; set; } = new();
        public JsonObject Menu { get; set; }

        public string MenuKey => (string)Menu["clave_menu"];
    }
}
