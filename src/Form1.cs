using System;
using System.IO;
using System.Net;
using System.Data.SQLite;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using ActualizadorCatalogoQuabetor.Properties;

namespace ActualizadorCatalogoQuabetor
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }


        private void btnActualizar_Click(object sender, EventArgs e)
        {
            // Checked on every click because a failed update clears rutabdok while the form stays
            // open.
            if (Settings.Default.rutabdok)
            {
                AgregarMensajeLog("Iniciando proceso de actualización...");
                ConectarYActualizarBaseDatos();
            }
            else
            {
                AgregarMensajeLog("La ruta de la base de datos no está configurada.");
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
           // Modo prueba || desarrollo
            if (modoPrueba)
            {

                // The reset also clears rutabd and both package numbers, so the path search runs
                // again.
                Properties.Settings.Default.Reset(); // Restablece los valores predeterminados
                Properties.Settings.Default.Save();
                AgregarMensajeLog("Modo prueba activado: Configuraciones restablecidas.");
            }

            lblFecha.Text = "Última actualización: " + Properties.Settings.Default.ultimaactu;
            // The button stays disabled until a database path is confirmed.
            btnActualizar.Enabled = false;
            AgregarMensajeLog("Inicio");
            AgregarMensajeLog("Iniciando verificación de la base de datos...");

            // Verifica si la base de datos está conectada, si no, busca la ruta
            if (Properties.Settings.Default.rutabdok)
            {
                AgregarMensajeLog("Base de datos verificada ok.");
                btnActualizar.Enabled = true;  // Habilitar el botón de actualización
            }
            else
            {
                VerificarRutaBaseDatos();
            }
        }

        /// <summary>
        /// Tries the default install location first and asks the user for the Data folder only when
        /// the file is missing there. On success, it saves the path and enables updates.
        /// </summary>
        private void VerificarRutaBaseDatos()
        {
            string rutaPorDefecto = @"C:\TelvaDex\CatalogoQuabetorBosch\Data\CatalogoQuabetor.sqlite";

            if (File.Exists(rutaPorDefecto))
            {
                Properties.Settings.Default.rutabdok = true;
                Properties.Settings.Default.rutabd = rutaPorDefecto;
                Properties.Settings.Default.Save();
                AgregarMensajeLog("Base de datos verificada ok.");
                btnActualizar.Enabled = true;
            }
            else
            {
                AgregarMensajeLog("No se encontró la base de datos en la ruta por defecto.");
                AgregarMensajeLog("Buscar ruta del catalogo.");
                MessageBox.Show("Debe identificar la ubicación de la instalación del catálogo. \n\r\n\r Por lo general se encuentra en el disco c: \n\r\n\r Navegar por 'Este Equipo' luego buscar Carpeta TelvaDex\\CatalogoQuabetorBosch\\Data  \n\r\n\r Pararse sobre la carpeta 'DATA' y poner SELECCIONAR CARPETA");
                using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
                {
                    // Cancelling leaves rutabdok false and the button disabled until the program
                    // is restarted.
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        // The user picks the folder, and the database file name is appended to it.
                        string rutaCompleta = Path.Combine(folderBrowser.SelectedPath, "CatalogoQuabetor.sqlite");

                        if (File.Exists(rutaCompleta))
                        {
                            Properties.Settings.Default.rutabdok = true;
                            Properties.Settings.Default.rutabd = rutaCompleta;
                            Properties.Settings.Default.Save();

                            AgregarMensajeLog("Base de datos identificada correctamente.");
                            btnActualizar.Enabled = true;
                        }
                        else
                        {
                            AgregarMensajeLog("No se pudo encontrar la base de datos en la ruta seleccionada. Cierre el programa y vuelva a intentarlo.");
                            MessageBox.Show("No se pudo encontrar la base de datos. Por favor, cierre el programa y vuelva a intentarlo.");
                            btnActualizar.Enabled = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Marks the database as logged in, reads the local and server package numbers, applies
        /// missing packages, then stamps the update date in both the settings and the database.
        /// </summary>
        private void ConectarYActualizarBaseDatos()
        {
            string connectionString = "Data Source=" + Properties.Settings.Default.rutabd + ";Version=3;";

            try
            {
                using (SQLiteConnection conexion = new SQLiteConnection(connectionString))
                {
                    conexion.Open();
                    AgregarMensajeLog("Conectado a la base de datos correctamente.");

                    // Verificar si la tabla TblLogueado está vacía
                    string verificarLogueado = "SELECT COUNT(*) FROM TblLogueado;";
                    SQLiteCommand cmdVerificarLogueado = new SQLiteCommand(verificarLogueado, conexion);
                    int count = Convert.ToInt32(cmdVerificarLogueado.ExecuteScalar());

                    // An empty TblLogueado gets one row with logueado 1, and Usuario is replaced
                    // by a single row.
                    if (count == 0)
                    {
                    // Si la tabla está vacía, insertar un nuevo registro
                    string insertarLogueado = "INSERT INTO TblLogueado (logueado) VALUES (1);";
                    SQLiteCommand cmdInsertarLogueado = new SQLiteCommand(insertarLogueado, conexion);
                    cmdInsertarLogueado.ExecuteNonQuery();



                        // Luego insertar en Usuario
                        string eliminarUsuario = "DELETE FROM Usuario;";
                        SQLiteCommand cmdEliminarUsuario = new SQLiteCommand(eliminarUsuario, conexion);
                        cmdEliminarUsuario.ExecuteNonQuery();

                        string insertarUsuario = "INSERT INTO Usuario (Usuario, Contrasenia) VALUES ('quabetor','quabetor');";
                        SQLiteCommand cmdInsertarUsuario = new SQLiteCommand(insertarUsuario, conexion);
                        cmdInsertarUsuario.ExecuteNonQuery();
                    }
                    else
                    {
                        // Si la tabla no está vacía, verificar si el valor logueado es '0' y actualizar a '1'
                        string verificarValorLogueado = "SELECT Logueado FROM TblLogueado;";
                        SQLiteCommand cmdVerificarValorLogueado = new SQLiteCommand(verificarValorLogueado, conexion);
                        // ExecuteScalar reads Logueado from the first row only. When it is 0,
                        // every row is set to 1 and Usuario is replaced. When it is already
                        // nonzero, Usuario is not touched.
                        int valorLogueado = Convert.ToInt32(cmdVerificarValorLogueado.ExecuteScalar());

                        if (valorLogueado == 0)
                        {
                        // Si el valor es 0, actualizar a 1
                        string actualizarLogueado = "UPDATE TblLogueado SET logueado = 1;";
                            SQLiteCommand cmdActualizarLogueado = new SQLiteCommand(actualizarLogueado, conexion);
                            cmdActualizarLogueado.ExecuteNonQuery();

                            // Luego insertar en Usuario
                            string eliminarUsuario = "DELETE FROM Usuario;";
                            SQLiteCommand cmdEliminarUsuario = new SQLiteCommand(eliminarUsuario, conexion);
                            cmdEliminarUsuario.ExecuteNonQuery();

                            string insertarUsuario = "INSERT INTO Usuario (Usuario, Contrasenia) VALUES ('quabetor','quabetor');";
                            SQLiteCommand cmdInsertarUsuario = new SQLiteCommand(insertarUsuario, conexion);
                            cmdInsertarUsuario.ExecuteNonQuery();
                        }
                    }
                    AgregarMensajeLog("Loguin actualizado en la base de datos.");

                    // Obtener el último paquete de la base de datos
                    ObtenerUltimoPaqueteBD(conexion);
                    
                    // Obtener el último paquete del servidor FTP
                    if (!ConectarAlFTP())
                    {
                        // Returning here skips the date stamp, so the label, ultimaactu and
                        // FechaActualizacionDatos keep the previous update time when the server
                        // number could not be read.
                        return;
                    }

                    // Packages are fetched only when the server number is strictly greater than
                    // the database number. An equal or lower server number counts as up to date,
                    // and the date is still stamped below.
                    if (Properties.Settings.Default.ultimopaqueteFtp > Properties.Settings.Default.ultimopaqueteBd)
                    {
                        if (!DescargarYActualizarPaquetes())
                        {
                            // A failed package also returns before the date stamp. Packages
                            // applied before the failure stay in the database and in paquetes.
                            return;
                        }
                    }
                    else
                    {
                        AgregarMensajeLog("CATALOGO ACTUALIZADO OK. NO HAY CAMBIOS");
                        AgregarMensajeLog(" ");
                    }
                    // The same text is saved in settings and in FechaActualizacionDatos, and it is
                    // shown verbatim on the next load.
                    string fechaActual = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    lblFecha.Text = "Última actualización: " + fechaActual;

                    // Guarda la fecha en la propiedad ultimaactu
                    Properties.Settings.Default.ultimaactu = fechaActual;
                    Properties.Settings.Default.Save();

                    // Actualizar fecha
                    string sqlActualizarFecha = "UPDATE FechaActualizacionDatos SET UltimaFechaActu = @fecha;";
                    SQLiteCommand cmdActualizarFecha = new SQLiteCommand(sqlActualizarFecha, conexion);
                    cmdActualizarFecha.Parameters.AddWithValue("@fecha", fechaActual);
                    cmdActualizarFecha.ExecuteNonQuery();
                    AgregarMensajeLog("TERMINADA actualizacion");
                    AgregarMensajeLog(" ");
                    conexion.Close();
                }
            }
            catch (Exception ex)
            {
                // Clearing the path makes the next load run VerificarRutaBaseDatos again, and
                // keeps the button disabled until a database is found.
                AgregarMensajeLog("ERROR al conectar con la base de datos: " + ex.Message + ". Cierre el programa y vuelva a intentar mas tarde o comuniquese con el admin.");
                Properties.Settings.Default.rutabdok = false;
                Properties.Settings.Default.rutabd = string.Empty;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// A MAX over an empty paquetes table returns NULL, read here as DBNull. The number is then
        /// set to 0, so the download range starts at package 1.
        /// </summary>
        private void ObtenerUltimoPaqueteBD(SQLiteConnection conexion)
        {
            string query = "SELECT MAX(idpaquete) FROM paquetes;";
            SQLiteCommand cmd = new SQLiteCommand(query, conexion);
            object result = cmd.ExecuteScalar();

            if (result != DBNull.Value)
            {
                Properties.Settings.Default.ultimopaqueteBd = Convert.ToInt32(result);
            }
            else
            {
                Properties.Settings.Default.ultimopaqueteBd = 0; // Valor predeterminado si no hay paquetes
            }

            Properties.Settings.Default.Save();
            AgregarMensajeLog($"Nro de Actualizacion en BD: {Properties.Settings.Default.ultimopaqueteBd}");
        }


        /// <summary>
        /// Reads the latest package number from the first line of ultimopaquete.csv on the server.
        /// Returns false when the download fails or the line is not a bare integer.
        /// </summary>
        private bool ConectarAlFTP()
        {
            bool numeroLeido = false;
            try
            {
                // rutaftp must end with '/', because file names are appended to it directly.
                string rutaFtp = Properties.Settings.Default.rutaftp + "ultimopaquete.csv";
                string rutaArchivoLocal = Path.Combine(Path.GetTempPath(), "ultimopaquete.csv");

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(rutaFtp);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential("FTP_USER", "FTP_PASSWORD");

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream fileStream = new FileStream(rutaArchivoLocal, FileMode.Create))
                {
                    responseStream.CopyTo(fileStream);
                }
                   
                // Leer el número de actualización desde el archivo CSV
                string[] lineasActualizacion = File.ReadAllLines(rutaArchivoLocal);

                // Only the first line is read. An empty file or non-numeric text leaves
                // ultimopaqueteFtp unchanged.
                if (lineasActualizacion.Length > 0 && int.TryParse(lineasActualizacion[0], out int ultimoPaqueteFtp))
                {
                    Properties.Settings.Default.ultimopaqueteFtp = ultimoPaqueteFtp;
                    Properties.Settings.Default.Save();

                    AgregarMensajeLog($"Nro de Actualizacion en servidor: {Properties.Settings.Default.ultimopaqueteFtp}");
                    numeroLeido = true;
                    
                }
                else
                {
                    AgregarMensajeLog("ERROR. No se pudo leer el numero de la última actualizacion desde servidor.");
                }

                // When an exception is thrown, the catch skips this delete. The next download
                // overwrites the file through FileMode.Create.
                File.Delete(rutaArchivoLocal); // Eliminar archivo temporal
            }
            catch (Exception ex)
            {
                // Unlike AgregarMensajeLog, this writes only to the text box and not to log.txt.
                txtBoxLog.AppendText($"Error al conectar con servidor: {ex.Message}\r\n Cierr el programa y Vuelva a intentar mas tarde o avise al admin. \r\n");
            }
            return numeroLeido;
        }

        /// <summary>
        /// Downloads and applies the missing packages one at a time, in ascending order. Returns
        /// false at the first package that fails, and the caller then stops without stamping the
        /// date.
        /// </summary>
        private bool DescargarYActualizarPaquetes()
        {         
            // Calcular el rango de paquetes faltantes
            int paqueteInicio = Properties.Settings.Default.ultimopaqueteBd + 1;
            int paqueteFin = Properties.Settings.Default.ultimopaqueteFtp;

            // Carpeta de descarga
            string carpetaDescarga = Path.Combine(Path.GetDirectoryName(Properties.Settings.Default.rutabd), "paquetesdescargados");          
            Directory.CreateDirectory(carpetaDescarga);


            // Each package is committed and recorded in paquetes before the next one is
            // downloaded. After a failure at package i, the next run reads MAX(idpaquete) again
            // and resumes at i.
            for (int i = paqueteInicio; i <= paqueteFin; i++)
            {
                string archivo = $"{i}.csv";
                string rutaRemota = Properties.Settings.Default.rutaftp + archivo;
                string rutaLocal = Path.Combine(carpetaDescarga, archivo);

                try
                {
                    // Descargar el paquete
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(rutaRemota);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential("FTP_USER", "FTP_PASSWORD");

                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                    using (FileStream fileStream = new FileStream(rutaLocal, FileMode.Create))
                    {
                        responseStream.CopyTo(fileStream);
                    }

                    AgregarMensajeLog($"Descargado paquete {i}.");

                    // Actualizar la base de datos con el paquete
                    if (ActualizarBaseDatosConArchivo(rutaLocal))
                    {
                        AgregarMensajeLog($"Procesando Actualizacion Nro {i} en la base de datos.");

                        AgregarPaqueteEnBD(i, archivo);

                        AgregarMensajeLog($"Actualizacion Nro {i} Procesada OK.");
                    }
                    else
                    {
                        AgregarMensajeLog($"Error al procesar actualizacion Nro {i}.");
                        // Throwing sends the failure into the catch below, so logging and file
                        // cleanup share one path.
                        throw new Exception($"Error al procesar el paquete {i}.");
                    }
                }
                catch (Exception ex)
                {
                    AgregarMensajeLog($"Error en el paquete {i}: {ex.Message}");

                    // Si ocurre un error, eliminar el paquete actual y los siguientes ya descargados
                    for (int j = i; j <= paqueteFin; j++)
                    {
                        string archivoEliminar = Path.Combine(carpetaDescarga, $"{j}.csv");
                        if (File.Exists(archivoEliminar))
                        {
                            File.Delete(archivoEliminar);
                        }
                    }

                    return false; // Salir del ciclo para no seguir procesando
                }
            
            }
            return true;
        }

        /// <summary>
        /// Loads one package CSV into ProductosImportar and merges it into productos and DtosListas
        /// inside a single transaction. All steps commit together or none do.
        /// </summary>
        private bool ActualizarBaseDatosConArchivo(string rutaArchivo)
        {
            try
            {
                // This is a second connection to the same file, opened while the caller's
                // connection is still open.
                using (SQLiteConnection conexion = new SQLiteConnection("Data Source=" + Properties.Settings.Default.rutabd + ";Version=3;"))
                {
                    conexion.Open();

                    using (SQLiteTransaction transaction = conexion.BeginTransaction())
                    {
                        try
                        {
                            // Paso 1.1: Limpiar la tabla ProductosImportar antes de cargar los datos nuevos
                            string limpiarTabla = "DELETE FROM ProductosImportar;";
                            // Emptying the staging table per package means the update and insert
                            // steps below see only this file's rows.
                            using (SQLiteCommand cmdLimpiar = new SQLiteCommand(limpiarTabla, conexion, transaction))
                            {
                                cmdLimpiar.ExecuteNonQuery();
                            }

                            // Paso 1.2: Insertar datos en la tabla temporal ProductosImportar
                            string sqlInsertarTemporal = @"
                        INSERT INTO ProductosImportar 
                        (IdProducto, Codigo, CODIGOLISTA, LISTA, Articulo, Descripcion, DESCRIPCIONFACTURACION, PrecioLista, CodigoBusqueda) 
                        VALUES 
                        (@IdProducto, @Codigo, @CODIGOLISTA, @LISTA, @Articulo, @Descripcion, @DESCRIPCIONFACTURACION, @PrecioLista, @CodigoBusqueda);";

                            using (SQLiteCommand cmdTemporal = new SQLiteCommand(sqlInsertarTemporal, conexion, transaction))
                            {
                                cmdTemporal.Parameters.Add("@IdProducto", System.Data.DbType.Int32);
                                cmdTemporal.Parameters.Add("@Codigo", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@CODIGOLISTA", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@LISTA", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@Articulo", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@Descripcion", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@DESCRIPCIONFACTURACION", System.Data.DbType.String);
                                cmdTemporal.Parameters.Add("@PrecioLista", System.Data.DbType.Decimal);
                                cmdTemporal.Parameters.Add("@CodigoBusqueda", System.Data.DbType.String);

                                string[] lineas = File.ReadAllLines(rutaArchivo);

                                for (int i = 1; i < lineas.Length; i++) // Comenzar en 1 para omitir cabecera
                                {
                                    string linea = lineas[i];
                                    // Fields are split on ';' with no quoting, so a ';' inside a
                                    // text field shifts every later column. Fields beyond the
                                    // ninth are ignored.
                                    string[] columnas = linea.Split(';');
                                    if (columnas.Length < 9)
                                    {
                                        // Registrar un error o continuar con la siguiente línea
                                        AgregarMensajeLog($"La línea {i + 1} no tiene suficientes campos.");
                                        continue;
                                    }

                                    // Validar IdProducto
                                    if (!int.TryParse(columnas[0], out int idProducto))
                                    {
                                        AgregarMensajeLog($"El 'IdProducto' en la línea {i + 1} no es válido: '{columnas[0]}'");
                                        continue; // Saltar esta línea y continuar con la siguiente
                                    }

                                    // Validar PrecioLista
                                    if (!decimal.TryParse(columnas[7], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal precioLista))
                                    {
                                        AgregarMensajeLog($"El 'PrecioLista' en la línea {i + 1} no es válido: '{columnas[7]}'");
                                        continue; // Saltar esta línea y continuar con la siguiente
                                    }

                                    // The same command and parameters are reused for every row.
                                    // Each row overwrites all nine values before executing.
                                    cmdTemporal.Parameters["@IdProducto"].Value = idProducto;
                                    cmdTemporal.Parameters["@Codigo"].Value = columnas[1];
                                    cmdTemporal.Parameters["@CODIGOLISTA"].Value = columnas[2];
                                    cmdTemporal.Parameters["@LISTA"].Value = columnas[3];
                                    cmdTemporal.Parameters["@Articulo"].Value = columnas[4];
                                    cmdTemporal.Parameters["@Descripcion"].Value = columnas[5];
                                    cmdTemporal.Parameters["@DESCRIPCIONFACTURACION"].Value = columnas[6];
                                    cmdTemporal.Parameters["@PrecioLista"].Value = precioLista;
                                    cmdTemporal.Parameters["@CodigoBusqueda"].Value = columnas[8];

                                    cmdTemporal.ExecuteNonQuery();
                                }
                            }

                            // Paso 2: Actualizar la tabla productos
                            string sqlActualizar = @"
                        UPDATE productos
                        SET
                            Codigo = (SELECT pi.Codigo FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            CODIGOLISTA = (SELECT pi.CODIGOLISTA FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            LISTA = (SELECT pi.LISTA FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            Articulo = (SELECT pi.Articulo FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            Descripcion = (SELECT pi.Descripcion FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            DESCRIPCIONFACTURACION = (SELECT pi.DESCRIPCIONFACTURACION FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            PrecioLista = (SELECT pi.PrecioLista FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto),
                            CodigoBusqueda = (SELECT pi.CodigoBusqueda FROM ProductosImportar pi WHERE pi.IdProducto = productos.IdProducto)
                        WHERE IdProducto IN (SELECT IdProducto FROM ProductosImportar);
                    ";

                            // Only productos rows whose IdProducto appears in the staging table
                            // are changed. If an id appears more than once in the file, each
                            // subquery takes one of those rows.
                            using (SQLiteCommand cmdActualizar = new SQLiteCommand(sqlActualizar, conexion, transaction))
                            {
                                cmdActualizar.ExecuteNonQuery();
                            }

                            // Paso 3: Insertar nuevos productos que no existan en productos
                            string sqlInsertar = @"
                        INSERT INTO productos (IdProducto, Codigo, CODIGOLISTA, LISTA, Articulo, Descripcion, DESCRIPCIONFACTURACION, PrecioLista, CodigoBusqueda)
                        SELECT IdProducto, Codigo, CODIGOLISTA, LISTA, Articulo, Descripcion, DESCRIPCIONFACTURACION, PrecioLista, CodigoBusqueda
                        FROM ProductosImportar
                        WHERE IdProducto NOT IN (SELECT IdProducto FROM productos);
                    ";

                            // Inserts only ids not already present in productos. Rows updated in
                            // the previous step are not inserted again.
                            using (SQLiteCommand cmdInsertar = new SQLiteCommand(sqlInsertar, conexion, transaction))
                            {
                                cmdInsertar.ExecuteNonQuery();
                            }

                            string sqlListas = @"
                        INSERT INTO DtosListas (CodigoLista,Lista) SELECT ListasAgrupadas.CodigoLista,ListasAgrupadas.Lista 
                        FROM ListasAgrupadas LEFT OUTER JOIN DtosListas ON ListasAgrupadas.CodigoLista=DtosListas.CodigoLista 
                        WHERE (((DtosListas.CodigoLista) Is Null));";

                            // Adds each CodigoLista from ListasAgrupadas that has no match in
                            // DtosListas yet. Existing rows are left untouched.
                            using (SQLiteCommand cmdListas = new SQLiteCommand(sqlListas, conexion, transaction))
                            {
                                cmdListas.ExecuteNonQuery();
                            }

                            // Completar la transacción
                            transaction.Commit();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Revertir la transacción en caso de error
                            transaction.Rollback();
                            AgregarMensajeLog("Error al actualizar la base de datos: " + ex.Message);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when opening the connection or beginning the transaction fails.
                AgregarMensajeLog("Error al procesar el archivo " + Path.GetFileName(rutaArchivo) + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records a package as applied and moves ultimopaqueteBd to it. This uses its own
        /// connection, outside the package transaction.
        /// </summary>
        private void AgregarPaqueteEnBD(int idPaquete, string nombreArchivo)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Properties.Settings.Default.rutabd + ";Version=3;"))
            {
                conn.Open();
                // Only idpaquete and nombrearchivo vary. The other columns always receive the same
                // literals.
                string query = "INSERT INTO paquetes (idpaquete, nombrearchivo, rutaArchivo,fechabajada, tamanioarchivo) VALUES (@idpaquete, @nombrearchivo, 'Ruta', 'fecha','100');";
                SQLiteCommand cmd = new SQLiteCommand(query, conn);
                cmd.Parameters.AddWithValue("@idpaquete", idPaquete);
                cmd.Parameters.AddWithValue("@nombrearchivo", nombreArchivo);
                cmd.ExecuteNonQuery();
            }

            // Actualizar el último paquete en Properties
            Properties.Settings.Default.ultimopaqueteBd = idPaquete;
            Properties.Settings.Default.Save();
        }

        private void AgregarMensajeLog(string mensaje)
        {
            // Every message goes both to the text box and to log.txt.
            txtBoxLog.AppendText($"{DateTime.Now:dd/MM/yyyy HH:mm:ss} - {mensaje}{Environment.NewLine}");
            RegistrarEnLog(mensaje);
        }

        private void RegistrarEnLog(string mensaje)
        {
            string rutaLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            // AppendAllText creates log.txt beside the executable if it is missing. The file
            // timestamp uses the current culture's default format.
            File.AppendAllText(rutaLog, $"{DateTime.Now}: {mensaje}\r\n");
        }
    }
}
