// Stand-in for the network between the app and the hosts its code names or forces to https (Café lookup, Elevate,
// CaldanexOne): the server's public port is also an HTTP(S) proxy. It answers "CONNECT host:443", ends TLS with a
// certificate issued on the fly for that host by its own CA (PEM in the --ca file, its key in <file>.key; made at the
// first start and reused while both files exist, so one SSL_CERT_FILE serves many server starts), and hands the
// decrypted bytes to the server's own Kestrel port; plain requests (origin-form or absolute-form) go there unchanged.
// The Host header travels untouched, so the routes in Program.cs tell the hosts apart. The app process trusts the CA
// through SSL_CERT_FILE and finds the proxy through HTTPS_PROXY/HTTP_PROXY; nothing on the machine is changed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TALRAREL.StubServer
{
    public sealed class Proxy
    {
        readonly TcpListener listener;
        readonly X509Certificate2 ca;
        readonly RSA leafKey = RSA.Create(2048);
        readonly ConcurrentDictionary<string, SslStreamCertificateContext> certificates = new(StringComparer.OrdinalIgnoreCase);
        int backendPort;

        public int Port { get; }
        public string CaPath { get; }

        public Proxy(int port, string caPath)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            CaPath = Path.GetFullPath(caPath ?? Path.Combine(Path.GetTempPath(), "talrarel-stub-ca-" + Port + ".pem"));
            FileStream held = null;
            for (int i = 0; held == null; i++)   // servers started together with one --ca file make the CA once
            {
                try { held = new FileStream(CaPath + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 200) { Thread.Sleep(50); }
            }
            using var lockFile = held;
            if (File.Exists(CaPath) && File.Exists(CaPath + ".key"))
            {
                ca = X509Certificate2.CreateFromPemFile(CaPath, CaPath + ".key");
                return;
            }
            var caKey = RSA.Create(2048);
            var request = new CertificateRequest("CN=TALRAREL Stub Server CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
            File.WriteAllText(CaPath + ".key", caKey.ExportPkcs8PrivateKeyPem() + "\n");
            File.WriteAllText(CaPath, ca.ExportCertificatePem() + "\n");
        }

        public void Start(int backend)
        {
            backendPort = backend;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Serve(client);
                }
            });
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var buffer = new byte[65536];
                    int count = 0, end;
                    while ((end = HeaderEnd(buffer, count)) < 0)
                    {
                        int read = await stream.ReadAsync(buffer.AsMemory(count));
                        if (read == 0 || (count += read) == buffer.Length) return;
                    }
                    string head = Encoding.ASCII.GetString(buffer, 0, end);
                    if (!head.StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase))
                    {
                        await Relay(stream, buffer.AsMemory(0, count));
                        return;
                    }
                    string authority = head.Split(' ', 3)[1];
                    int colon = authority.LastIndexOf(':');
                    string host = (colon > 0 && !authority.EndsWith("]") ? authority[..colon] : authority).Trim('[', ']');
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    using var tls = new SslStream(stream);
                    await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificateContext = certificates.GetOrAdd(host, Issue) });
                    await Relay(tls, buffer.AsMemory(end + 4, count - end - 4));
                }
                catch (Exception) { }
            }
        }

        // Copies both ways between the client and the server's Kestrel port until either side closes.
        async Task Relay(Stream client, ReadOnlyMemory<byte> first)
        {
            using var upstream = new TcpClient();
            await upstream.ConnectAsync(IPAddress.Loopback, backendPort);
            var up = upstream.GetStream();
            if (first.Length > 0) await up.WriteAsync(first);
            var toServer = Task.Run(async () =>
            {
                try { await client.CopyToAsync(up); upstream.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
            });
            try { await up.CopyToAsync(client); } catch (Exception) { }
        }

        static int HeaderEnd(byte[] buffer, int count)
        {
            for (int i = 0; i + 3 < count; i++)
                if (buffer[i] == '\r' && buffer[i + 1] == '\n' && buffer[i + 2] == '\r' && buffer[i + 3] == '\n') return i;
            return -1;
        }

        SslStreamCertificateContext Issue(string host)
        {
            var request = new CertificateRequest("CN=" + host, leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var names = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(host, out var ip)) names.AddIpAddress(ip); else names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            byte[] serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7F;
            using var issued = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial);
            using var withKey = issued.CopyWithPrivateKey(leafKey);
            var leaf = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
            return SslStreamCertificateContext.Create(leaf, new X509Certificate2Collection(X509CertificateLoader.LoadCertificate(ca.RawData)), offline: true);
        }
    }
}
