/*
 * Runs a TCP map server on the loopback address that answers one request per connection with data
 * read from ESRI shapefiles under the "mapy" directory. Main accepts clients and gives each its
 * own thread. On that thread, HandleClientThread reads the request with ReadRequest, lets
 * RalnoRoProtokol classify it and encode the reply, and sends the reply with SendResponse before
 * closing. Info requests are answered by HandleGetParameters, which lists map and layer
 * directories and merges their header bounding boxes. Data requests go to HandleDataShp, which
 * reads polyline and polygon records from the chosen layers after CestaVrstvy has confirmed each
 * path lies inside the data directory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using RalnoRo;

namespace Server {
    class Program {
        /// <summary>
        /// A Test request must carry exactly this string, compared ordinally and case-sensitively,
        /// to get a positive reply.
        /// </summary>
        private const string Jmeno = "LANDEVEXSERVER";
        static void Main(string[] args) {
            Console.Title = "Server";

            // A missing data directory only produces a warning; later Info and Data requests then
            // fail inside their handlers and are answered with an error response.
            if(!Directory.Exists("mapy"))
                Console.WriteLine("VAROVÁNÍ: CHYBÍ ADRESÁŘ S DATY V ADRESÁŘI {0}", Directory.GetCurrentDirectory());

            // Bound to loopback on port 1234, so only clients on the same machine can connect.
            IPAddress ip = IPAddress.Parse("127.0.0.1");
            TcpListener listener = new TcpListener(ip, 1234);

            Console.WriteLine("Server spuštěn. Čekáme na připojení");
            listener.Start();
            while(true) {
                TcpClient client = listener.AcceptTcpClient();
                // One thread per connection with no limit; the accept loop never exits, so Main
                // runs until the process is stopped.
                Thread thread = new Thread(new ParameterizedThreadStart(HandleClientThread));
                thread.Start(client);
            }

        }

        static void HandleClientThread(object obj) {
            using(TcpClient client = obj as TcpClient) {
                // Stays empty for an unrecognised request type, so such a client receives zero
                // bytes before the connection closes.
                byte[] response=new byte[0];
                try {
                    byte[] readBuffer = ReadRequest(client);

                    switch(RalnoRoProtokol.ParseRequest(readBuffer)) {
                        case TypOperace.Test: {
                            Console.WriteLine("Klient testuje dostupnost svého serveru.");
                            string jmeno = RalnoRoProtokol.AcceptRequestConectionTest(readBuffer);

                            if(Jmeno.Equals(jmeno)) {
                                response=RalnoRoProtokol.SendResponseConectionTest(true);
                            } else {
                                response=RalnoRoProtokol.SendResponseConectionTest(false);
                            }
                            break;
                        }
                        case TypOperace.Info: {
                            Console.WriteLine("Klient si žádá seznam dostupných dat.");
                            response=RalnoRoProtokol.SendResponseGetLayers(HandleGetParameters());
                            break;
                        }
                        case TypOperace.Data: {
                            DataStruct data=RalnoRoProtokol.AcceptRequestGetData(readBuffer);
                            Console.WriteLine("Klient si žádá mapová data od: {0} x {1} do: {2} x {3}",
                                data.MinX, data.MinY, data.MaxX, data.MaxY);

                            MapDataSet dataSet=HandleDataShp(data);

                            response=RalnoRoProtokol.SendResponseGetData(dataSet);
                            break;
                        }
                        default: {
                            Console.WriteLine("Vnitřní chyba protokolu.");
                            break;
                        }
                    }
                    Console.WriteLine("Požadavek vyřízen.");

                } catch(Exception ex) {
                    // This also catches the UnauthorizedAccessException from CestaVrstvy and
                    // file-open errors for missing layers, and the message is sent back to the
                    // client.
                    Console.WriteLine(ex.Message);
                    response=RalnoRoProtokol.SendErrorResponse(ex.Message);
                } finally {
                    // Runs on success and failure, so the client always gets a reply before the
                    // connection closes; a client that has already left is only logged.
                    try {
                        SendResponse(client,response);
                    } catch(Exception ex) {
                        Console.WriteLine(ex.Message);
                    }
                    client.Close();
                    Console.WriteLine("Připojení uzavřeno");
                }
            }
        }

        /// <summary>
        /// Builds the reply for a Data request, producing one MapData per selected layer and one
        /// MapDataRecord per part of each polyline or polygon shape.
        /// </summary>
        private static MapDataSet HandleDataShp(DataStruct data) {
            MapDataSet ret=new MapDataSet();

            for(int j = 0; j < data.atributy.GetLength(0); j++) {
                // Each row of atributy has a flag at index 1, then pairs of layer path and flag
                // starting at index 2. A layer is read only when both the row flag and the layer's
                // own flag equal "1".
                for(int i = 2; i < data.atributy[j].Length; i+=2) {
                    if(data.atributy[j][1] == "1" && data.atributy[j][i+1] == "1") {
                        MapData md = new MapData(data.atributy[j][i]);
                        // CestaVrstvy throws before the file is opened if the layer path leads
                        // outside the data directory, which aborts the whole request.
                        using(FileStream fs=new FileStream(CestaVrstvy(data.atributy[j][i]), FileMode.Open, FileAccess.Read)) {

                            try {
                                using(BinaryReader reader=new BinaryReader(fs)) {

                                    // Shapefile header layout: a big-endian file length at byte
                                    // 24, a little-endian shape type at 32, the bounding box from
                                    // 36, and records starting at byte 100.
                                    fs.Seek(24L, SeekOrigin.Begin);

                                    int fileLen = IPAddress.NetworkToHostOrder(reader.ReadInt32());

                                    fs.Seek(32L, SeekOrigin.Begin);

                                    int fileShapeType = reader.ReadInt32();

                                    double[] fileBBox =new double [4];
                                    for(int k = 0; k < 4; k++) {
                                        fileBBox[k] = reader.ReadDouble();                                      // BB    Bounding Box
                                    }

                                    fs.Seek(100L, SeekOrigin.Begin);

                                    while(fs.Length>fs.Position) {
                                        // Skips the record number and reads the content length,
                                        // a big-endian int in 16-bit words.
                                        fs.Seek(4L, SeekOrigin.Current);
                                        int delkaObsahu = IPAddress.NetworkToHostOrder(reader.ReadInt32()) * 2;

                                        int shapeType = reader.ReadInt32();
                                        // Only types 3 (polyline) and 5 (polygon) share this
                                        // layout; any other type is logged and the rest of its
                                        // content is skipped.
                                        if(shapeType == (int)TypObjektu.Polygon || shapeType == (int)TypObjektu.Poly_line) {

                                            double[] bBox=new double[4];

                                            for(int k = 0; k < 4; k++) {
                                                bBox[k]=reader.ReadDouble();
                                            }

                                            int numParts = reader.ReadInt32();
                                            int numPoints = reader.ReadInt32();

                                            // parts holds the index of the first point of each
                                            // part within the shared point arrays.
                                            int[] parts=new int[numParts];
                                            for(int k = 0; k < numParts; k++) {
                                                parts[k]=reader.ReadInt32();
                                            }

                                            double[] pointsX=new double[numPoints];
                                            double[] pointsY=new double[numPoints];
                                            for(int k = 0; k < numPoints; k++) {
                                                pointsX[k]=reader.ReadDouble();
                                                pointsY[k]=reader.ReadDouble();
                                            }

                                            for(int k = 0; k < numParts; k++) {

                                                // Part k runs up to the next part's start, or up to
                                                // numPoints for the last part. For example, with 10
                                                // points and parts [0, 4], part 0 gets points 0 to 3
                                                // (4 points) and part 1 gets points 4 to 9 (6
                                                // points).
                                                MapDataRecord record=new MapDataRecord(k + 1 < parts.Length ?
                                                    parts[k + 1] - parts[k] : pointsX.Length - parts[k],
                                                        (byte)shapeType);

                                                for(int l = 0,m = parts[k]; m < (k + 1 < parts.Length?parts[k + 1]:numPoints); l++,m++) {
                                                    record.Souradnice[l] = new PointD(pointsX[m], pointsY[m]);
                                                }

                                                md.Objekty.Add(record);
                                            }
                                        } else {
                                            Console.WriteLine("Zadaný objekt není POLYGON ci POLYLINE !! - "+ shapeType);
                                            // The content length includes the 4-byte shape type
                                            // already read, so 4 is subtracted. For example, 10
                                            // words make 20 bytes, and 16 bytes are skipped.
                                            fs.Seek(delkaObsahu - 4, SeekOrigin.Current);
                                        }

                                    }

                                }
                                fs.Close();
                                fs.Dispose();

                                // Reached only when the file was read to its end; a layer that
                                // ends early is dropped with all its records, and the remaining
                                // layers are still processed.
                                ret.Vrstvy.Add(md);
                            } catch(EndOfStreamException) {
                                Console.WriteLine("KONEC SOUBORU.");
                            }
                        }
                    }
                }
            }
            // Runs once on the whole set, after all layers are read, with the request's
            // parameters.
            ret.Optimalizovat(data);
            return ret;
        }

        /// <summary>
        /// Resolves a layer directory to the full path of its data.shp and rejects any result
        /// outside the "mapy" directory. Relative paths and ".." segments are resolved first, and
        /// an absolute path is checked the same way.
        /// </summary>
        private static string CestaVrstvy(string cesta) {
            // The trailing separator keeps a sibling directory such as "mapy2" from passing the
            // prefix test. For example, with base "/srv/mapy/", "mapy/a/b" becomes
            // "/srv/mapy/a/b/data.shp" and passes, while "../x" fails.
            string zaklad = Path.GetFullPath("mapy").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string plna = Path.GetFullPath(Path.Combine(cesta, "data.shp"));
            if(!plna.StartsWith(zaklad, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Vrstva není v adresáři s daty.");
            return plna;
        }

        /// <summary>
        /// Builds the Info reply by listing each map directory with its layer subdirectories and
        /// widening the DataKDispozici bounds with the bounding box from each layer's header.
        /// </summary>
        private static DataKDispozici HandleGetParameters() {
            DataKDispozici ret=new DataKDispozici();

            double value = 0.0;

            //Načítáme všechny mapy které máme:
            string[] lokace = Directory.GetDirectories(@"mapy");
            string[][] cesty=new string[lokace.Length][];
            for(int i = 0; i < lokace.Length; i++) {
                //načteme všchny vrstvy ve složce:
                string[] vrstvy = Directory.GetDirectories(lokace[i]);   //vsechny nazvy
                // Each row is the map directory followed by its layer directories, all as paths
                // starting with "mapy". A map with no layers gives a one-element row, and its file
                // loop is skipped.
                cesty[i]=new string[vrstvy.Length+1];
                cesty[i][0]=lokace[i];       //první je celkovej nazev
                vrstvy.CopyTo(cesty[i], 1);     //a tam ostatní

            }
            ret.atributy = cesty;       //hotovo se strukturou atributů

            for(int i =0; i < cesty.Length; i++) {                      //prohledáváme všechny databáze
                for(int j = 1; j < cesty[i].Length; j++) {              //a všechny vrstvy každé databáze

                    //Načteme obecné položky shapu:
                    using(FileStream fs=new FileStream(cesty[i][j]+ "/data.shp", FileMode.Open, FileAccess.Read)) {
                        try {
                            using(BinaryReader reader=new BinaryReader(fs)) {

                                // The header bounding box starts at byte 36 in the order Xmin,
                                // Ymin, Xmax, Ymax. Each value only ever widens the merged bounds.
                                fs.Seek(36L, SeekOrigin.Begin);

                                value = reader.ReadDouble();
                                if(value<ret.MinX)
                                    ret.MinX=value;
                                value = reader.ReadDouble();
                                if(value<ret.MinY)
                                    ret.MinY=value;
                                value = reader.ReadDouble();
                                if(value>ret.MaxX)
                                    ret.MaxX=value;
                                value = reader.ReadDouble();
                                if(value>ret.MaxY)
                                    ret.MaxY=value;

                            }
                            fs.Close();
                            fs.Dispose();
                        } catch(EndOfStreamException) {
                            // Values read before the file ended stay merged; a missing data.shp is
                            // not caught here and turns the whole request into an error response.
                            Console.WriteLine("CHYBA: KONEC SOUBORU.");
                        }

                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Waits for the request's first bytes, then reads what has already arrived. A Data
        /// request carries its total length in bytes 1 to 4, so it is read until that length has
        /// arrived or the client stops sending.
        /// </summary>
        private static byte[] ReadRequest(TcpClient client) {
            // Blocks with no timeout until data arrives or the peer closes. If the peer closed,
            // Available is 0 and an empty request is returned.
            client.Client.Poll(-1, SelectMode.SelectRead);
            byte[] ret = new byte[client.Available];
            int precteno = client.Client.Receive(ret);
            while(precteno > 0 && ret[0] == (byte)TypOperace.Data) {
                // With fewer than 5 bytes the length field is incomplete, so the buffer is grown
                // to 5 first. For example, 3 bytes read means 2 more are received, and the next
                // pass reads the real length.
                int delka = precteno < 5 ? 5 : BitConverter.ToInt32(ret, 1);
                if(delka <= precteno)
                    break;
                Array.Resize(ref ret, delka);
                int dalsi = client.Client.Receive(ret, precteno, delka - precteno, SocketFlags.None);
                if(dalsi == 0) {
                    // The peer stopped sending, so the buffer is cut back to the bytes actually
                    // received.
                    Array.Resize(ref ret, precteno);
                    break;
                }
                precteno += dalsi;
            }

            return ret;
        }

        /// <summary>
        /// Writes the whole reply and flushes; an empty array writes nothing.
        /// </summary>
        private static void SendResponse(TcpClient client, byte[] response) {
            client.GetStream().Write(response, 0, response.Length);
            client.GetStream().Flush();
        }

    }
}
