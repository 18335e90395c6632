/*
 * End-to-end xUnit tests for the catalog updater form `Form1`, run against a local FTP server and
 * a fresh SQLite file. A shared fixture starts the server once for the class. Each test's
 * constructor empties the served folder, deletes the log file, builds a new database from the
 * schema script and points `Settings.Default` at both. A test then seeds rows with `Ejecutar`,
 * publishes package CSVs with `Publicar`, opens the form and clicks update, and checks the log
 * box, the tables through `Leer` and the settings. Parallel runs are disabled because settings,
 * log file and server folder are shared.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ActualizadorCatalogoQuabetor.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActualizadorCatalogoQuabetor.Tests
{
    // El servidor de actualizaciones de prueba: pyftpdlib de Debian en un puerto libre de 127.0.0.1,
    // sirviendo una carpeta que cada prueba llena.
    public sealed class ServidorFtp : IDisposable
    {
        /// <summary>
        /// The packages folder sits one level below a random temp folder, and the server's root is
        /// that parent, so the URL path /ActualizadorQuabetor/ maps to this folder.
        /// </summary>
        public readonly string Carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ActualizadorQuabetor");
        public readonly int Puerto;
        private readonly Process proceso;

        public ServidorFtp()
        {
            Directory.CreateDirectory(Carpeta);
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped
            // straight away so the Python server can bind the same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();

            proceso = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {Puerto} -u FTP_USER -P FTP_PASSWORD -d {Path.GetDirectoryName(Carpeta)}")
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is redirected, so it is read asynchronously to keep the pipe drained
            // while the server runs.
            proceso.BeginErrorReadLine();
            // Waits for the server to accept connections: up to 100 tries 100 ms apart, about ten
            // seconds. The first successful connect returns from the constructor.
            for (int intento = 0; intento < 100; intento++)
            {
                try { using (new TcpClient("127.0.0.1", Puerto)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Reached only if every connection attempt failed.
            throw new InvalidOperationException("El servidor FTP de prueba no arrancó.");
        }

        public void Dispose()
        {
            proceso.Kill();
        }
    }

    /// <summary>
    /// The class fixture gives every test the same server. xUnit builds a new instance per test, so
    /// the constructor and Dispose run around each test.
    /// </summary>
    public class Form1Tests : IClassFixture<ServidorFtp>, IDisposable
    {
        /// <summary>
        /// Header row written at the top of every published package, with nine columns in the order
        /// the data rows use.
        /// </summary>
        private const string Cabecera = "IdProducto;Codigo;CODIGOLISTA;LISTA;Articulo;Descripcion;DESCRIPCIONFACTURACION;PrecioLista;CodigoBusqueda";
        private readonly ServidorFtp servidor;
        private readonly string rutaBd;
        /// <summary>
        /// Log file next to the test assembly. The import test reads it after an update, so it is
        /// deleted before each test.
        /// </summary>
        private readonly string rutaLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
        private readonly List<Form> formularios = new List<Form>();

        public Form1Tests(ServidorFtp servidor)
        {
            this.servidor = servidor;
            // Removes packages and ultimopaquete.csv left by the previous test.
            foreach (string archivo in Directory.GetFiles(servidor.Carpeta))
            {
                File.Delete(archivo);
            }
            File.Delete(rutaLog);

            string carpetaBd = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(carpetaBd);
            rutaBd = Path.Combine(carpetaBd, "CatalogoQuabetor.sqlite");
            // Opening the connection creates the database file, and the schema script copied to
            // the output folder then builds its tables.
            Ejecutar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CatalogoQuabetor.sql")));

            // The FTP URL ends in the folder name that maps to Carpeta on this run's port.
            Settings.Default["rutaftp"] = $"ftp://127.0.0.1:{servidor.Puerto}/ActualizadorQuabetor/";
            Settings.Default.rutabd = rutaBd;
            Settings.Default.rutabdok = true;
            // An empty last-update value means the date label can only show a date written during
            // this test.
            Settings.Default.ultimaactu = "";
        }

        /// <summary>
        /// Closes every form opened through Abrir.
        /// </summary>
        public void Dispose()
        {
            foreach (Form formulario in formularios)
            {
                formulario.Dispose();
            }
        }

        [Fact]
        public void Inicio_ConRutaGuardada_VerificaLaBaseYHabilitaElBoton()
        {
            Form1 form = Abrir();

            Assert.Contains("Base de datos verificada ok.", Log(form));
            Assert.True(form.Controls["btnActualizar"].Enabled);
        }

        [Fact]
        public void Actualizar_DesdeElServidor_ImportaYRegistraLosPaquetes()
        {
            // Product 1 and list L01 exist before the update. The expected result has product 1
            // replaced with the new text and price 12.50, stored as 12.5, and product 2 and list
            // L02 added.
            Ejecutar("INSERT INTO productos VALUES (1, 'C1', 'L01', 'Filtros', 'Filtro', 'Filtro viejo', 'FILTRO', 10, 'C1');" +
                     "INSERT INTO DtosListas VALUES ('L01', 'Filtros');");
            Publicar(2,
                "1;C1;L01;Filtros;Filtro;Filtro nuevo;FILTRO;12.50;C1",
                "2;C2;L02;Bujias;Bujia;Bujia FR7;BUJIA;4.25;C2");

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Equal("1|Filtro nuevo|12.5;2|Bujia FR7|4.25", Leer("SELECT IdProducto, Descripcion, PrecioLista FROM productos ORDER BY IdProducto"));
            Assert.Equal("L01|Filtros;L02|Bujias", Leer("SELECT CodigoLista, Lista FROM DtosListas ORDER BY CodigoLista"));
            Assert.Equal("1|1.csv;2|2.csv", Leer("SELECT idpaquete, nombrearchivo FROM paquetes ORDER BY idpaquete"));
            Assert.Equal("1", Leer("SELECT Logueado FROM TblLogueado"));
            Assert.Equal("quabetor|quabetor", Leer("SELECT Usuario, Contrasenia FROM Usuario"));
            string fecha = Leer("SELECT UltimaFechaActu FROM FechaActualizacionDatos");
            // Checks the shape dd/MM/yyyy HH:mm:ss, not a fixed value.
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", fecha);
            Assert.Equal("Última actualización: " + fecha, form.Controls["lblFecha"].Text);
            Assert.Contains("TERMINADA actualizacion", Log(form));
            Assert.Contains("Actualizacion Nro 2 Procesada OK.", File.ReadAllText(rutaLog));

            // Al volver a abrir el programa la fecha se muestra una sola vez
            Assert.Equal("Última actualización: " + fecha, Abrir().Controls["lblFecha"].Text);
        }

        [Fact]
        public void Actualizar_SinPaquetesNuevos_NoImportaNada()
        {
            // Package 1 is already recorded and the server's last package is also 1, so there is
            // nothing to download. productos stays empty because the database is new.
            Ejecutar("INSERT INTO paquetes (idpaquete, nombrearchivo) VALUES (1, '1.csv');");
            Publicar(1, "1;C1;L01;Filtros;Filtro;Filtro;FILTRO;1.00;C1");

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Contains("CATALOGO ACTUALIZADO OK. NO HAY CAMBIOS", Log(form));
            Assert.Equal("", Leer("SELECT IdProducto FROM productos"));
        }

        /// <summary>
        /// null leaves the server without ultimopaquete.csv, and "dos" is not a number.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("dos")]
        public void Actualizar_SinNumeroDelServidor_NoUsaElGuardadoNiRegistraLaFecha(string ultimoPaquete)
        {
            Publicar(1, "1;C1;L01;Filtros;Filtro;Filtro;FILTRO;1.00;C1");
            string rutaUltimo = Path.Combine(servidor.Carpeta, "ultimopaquete.csv");
            File.Delete(rutaUltimo);
            if (ultimoPaquete != null)
            {
                File.WriteAllText(rutaUltimo, ultimoPaquete);
            }
            // A stored value of 1 would make the update look possible, so the test shows it is not
            // used in place of the server's number.
            Settings.Default.ultimopaqueteFtp = 1; // Guardado en una actualización anterior

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Equal("", Leer("SELECT IdProducto FROM productos"));
            Assert.Equal("", Leer("SELECT UltimaFechaActu FROM FechaActualizacionDatos"));
            Assert.DoesNotContain("TERMINADA actualizacion", Log(form));
        }

        [Fact]
        public void Actualizar_LineasInvalidas_SeOmitenYElRestoSeImporta()
        {
            Publicar(1,
                "X;C1;L01;Filtros;Filtro;Filtro;FILTRO;1.00;C1\r\n" +
                "2;C2;L01\r\n" +
                "3;C3;L01;Filtros;Filtro;Filtro;FILTRO;3.00;C3\r\n" +
                "4;C4;L01;Filtros;Filtro;Filtro;FILTRO;caro;C4");

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Contains("El 'IdProducto' en la línea 2 no es válido: 'X'", Log(form));
            Assert.Contains("La línea 3 no tiene suficientes campos.", Log(form));
            Assert.Contains("El 'PrecioLista' en la línea 5 no es válido: 'caro'", Log(form));
            Assert.Equal("3", Leer("SELECT IdProducto FROM productos"));
            Assert.Equal("1", Leer("SELECT idpaquete FROM paquetes"));
        }

        [Fact]
        public void Actualizar_PaqueteFaltanteEnElServidor_DetieneSinRegistrarlo()
        {
            // The server claims 3 packages but only 1.csv exists. Package 2 is therefore missing,
            // and the update must stop there with only package 1 recorded.
            Publicar(3, "1;C1;L01;Filtros;Filtro;Filtro;FILTRO;1.00;C1");

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Contains("Error en el paquete 2", Log(form));
            Assert.DoesNotContain("Descargado paquete 3.", Log(form));
            Assert.Equal("1", Leer("SELECT idpaquete FROM paquetes"));
        }

        [Fact]
        public void Actualizar_BaseSinTablas_RegistraElErrorYBorraLaRuta()
        {
            string rutaVacia = Path.Combine(Path.GetDirectoryName(rutaBd), "vacia.sqlite");
            // A zero-byte file opens as an SQLite database with no tables, so the update fails on
            // its first query.
            File.WriteAllBytes(rutaVacia, new byte[0]);
            Settings.Default.rutabd = rutaVacia;

            Form1 form = Abrir();
            Actualizar(form);

            Assert.Contains("ERROR al conectar con la base de datos", Log(form));
            Assert.False(Settings.Default.rutabdok);
            Assert.Equal("", Settings.Default.rutabd);
        }

        private Form1 Abrir()
        {
            // Show runs the form's load logic, which the startup test checks through the log and
            // the button state.
            Form1 form = new Form1();
            formularios.Add(form);
            form.Show();
            return form;
        }

        /// <summary>
        /// The tests read results right after this call, so they rely on the update being finished
        /// when PerformClick returns.
        /// </summary>
        private static void Actualizar(Form form)
        {
            ((Button)form.Controls["btnActualizar"]).PerformClick();
        }

        private static string Log(Form form)
        {
            return form.Controls["txtBoxLog"].Text;
        }

        /// <summary>
        /// Writes the server's last package number, then each row string as (i+1).csv after the
        /// header. For example, Publicar(2, a, b) writes "2", 1.csv and 2.csv.
        /// </summary>
        private void Publicar(int ultimoPaquete, params string[] paquetes)
        {
            File.WriteAllText(Path.Combine(servidor.Carpeta, "ultimopaquete.csv"), ultimoPaquete + "\r\n");
            for (int i = 0; i < paquetes.Length; i++)
            {
                File.WriteAllText(Path.Combine(servidor.Carpeta, $"{i + 1}.csv"), Cabecera + "\r\n" + paquetes[i] + "\r\n");
            }
        }

        /// <summary>
        /// Opens a new connection for each call. A single ExecuteNonQuery runs every statement in
        /// sql, which is how seeding passes several INSERTs at once.
        /// </summary>
        private void Ejecutar(string sql)
        {
            using (SQLiteConnection conexion = new SQLiteConnection("Data Source=" + rutaBd + ";Version=3;"))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conexion))
            {
                conexion.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns rows joined by ';' with fields joined by '|', so two rows of (1, 1.csv) and (2,
        /// 2.csv) give "1|1.csv;2|2.csv", and no rows give "". The invariant culture writes
        /// decimals with a dot, as in 12.5.
        /// </summary>
        private string Leer(string sql)
        {
            List<string> filas = new List<string>();
            using (SQLiteConnection conexion = new SQLiteConnection("Data Source=" + rutaBd + ";Version=3;"))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conexion))
            {
                conexion.Open();
                using (SQLiteDataReader lector = cmd.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        string[] campos = new string[lector.FieldCount];
                        for (int i = 0; i < campos.Length; i++)
                        {
                            campos[i] = Convert.ToString(lector.GetValue(i), CultureInfo.InvariantCulture);
                        }
                        filas.Add(string.Join("|", campos));
                    }
                }
            }
            return string.Join(";", filas);
        }
    }
}
