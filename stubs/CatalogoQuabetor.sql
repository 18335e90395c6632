-- Stand-in for the catalog program's SQLite database: the plainest schema of what the updater reads and writes.
CREATE TABLE TblLogueado (Logueado INTEGER);
CREATE TABLE Usuario (Usuario TEXT, Contrasenia TEXT);
CREATE TABLE paquetes (idpaquete INTEGER PRIMARY KEY, nombrearchivo TEXT, rutaArchivo TEXT, fechabajada TEXT, tamanioarchivo TEXT);
CREATE TABLE FechaActualizacionDatos (UltimaFechaActu TEXT);
INSERT INTO FechaActualizacionDatos (UltimaFechaActu) VALUES (NULL);
CREATE TABLE productos (IdProducto INTEGER PRIMARY KEY, Codigo TEXT, CODIGOLISTA TEXT, LISTA TEXT, Articulo TEXT, Descripcion TEXT, DESCRIPCIONFACTURACION TEXT, PrecioLista NUMERIC, CodigoBusqueda TEXT);
CREATE TABLE ProductosImportar (IdProducto INTEGER, Codigo TEXT, CODIGOLISTA TEXT, LISTA TEXT, Articulo TEXT, Descripcion TEXT, DESCRIPCIONFACTURACION TEXT, PrecioLista NUMERIC, CodigoBusqueda TEXT);
CREATE TABLE DtosListas (CodigoLista TEXT, Lista TEXT);
CREATE VIEW ListasAgrupadas AS SELECT DISTINCT CODIGOLISTA, LISTA FROM productos;
