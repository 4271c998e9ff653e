using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalnoRo
{
    /// <summary>
    /// Reprezentuje ID operace v povoleném intervalu
    /// </summary>
    public enum TypOperace : byte
    {
        /// <summary>
        /// Nulová operace.
        /// Nemá použití mimo tvorby tohoto protokolu
        /// </summary>
        Nic,
        /// <summary>
        /// Koresponduje s operacemi SendRequestConectionTest/AcceptRequestConectionTest a
        /// SendResponseConectionTest/AcceptResponseConectionTest
        /// </summary>
        Test,
        /// <summary>
        /// Koresponduje s operacemi SendRequestGetLayers/AcceptRequestGetLayers a
        /// SendResponseGetLayers/AcceptResponseGetLayers
        /// </summary>
        Info,
        /// <summary>
        /// Koresponduje s operacemi SendRequestGetData/AcceptRequestGetData a
        /// SendResponseGetData/AcceptResponseGetData
        /// </summary>
        Data,
        /// <summary>
        /// Koresponduje s operacemi SendErrorResponse a AcceptErrorResponse
        /// </summary>
        Chyba
    }

    /// <summary>
    /// Obsahuje metody pro práci s protokolem pro komunikaci serveru a klienta.
    /// Formát požadavků pro server je: 
    ///   _0___4___..............................
    ///   |ID\Velikost\\DATA/DATA/DATA/DATA/.../
    ///   Velikost dat je [ID + Velikost + DATA] u objektů sekvenčně za sebou
    /// Formát odpovědí ze serveru je: 
    ///         _0___4___..............................
    ///         |ID\Velikost\\DATA/DATA/DATA/DATA/.../
    ///         Ve všech případech mimo chybové hlášky je Velikost dat [ID + Velikost + DATA] 
    ///         u složitějších struktur je každá proměnná v datech nově vyznačena svým typem,
    ///         např. u závorek: "{", "}" nebo délkou: ,1234,, u textových proměnných který
    ///         je u Unicode typu 16 bitů a je tedy nutné zapisovat 2B na znak, nemusí odpovídat
    ///         deklarované délce, pokud jsou v bloku textu escape-sekvence. Příkladem takové
    ///         sekvence může být: ,4,"Ahoj\n," délka 4 zde odpovídá pouze slovu "Ahoj" navíc 
    ///         délka 4 neřeší koncové uvozovky. V tomto ohledu je nutné se zeptat programátora
    ///         pro podrobné informace pro jednotlivé funkce.
    /// </summary>
    public static class RalnoRoProtokol
    {
        /// <summary>
        /// Nastaví identifikátor požadávku serveru a kontroluje vlastnosti dat 
        /// </summary>
        /// <param name="request">Požadavek s daty pro odpověď na server</param>
        /// <returns>Operace ze serveru</returns>
        public static TypOperace ParseRequest(byte[] request)
        {
            if (request.Length < 1)
                throw new ArgumentException("Prázdná data.", "request");
            TypOperace typOperace = (TypOperace)request[0];
            switch (typOperace)
            {
                case TypOperace.Test:
                    if (request.Length <= 1)
                        throw new ArgumentException("Nulová délka názvu serveru.", "request");
                    break;
                case TypOperace.Info:
                    if (request.Length != 1)
                        throw new ArgumentException("Špatná velikost požadavku.", "request");
                    break;
                case TypOperace.Data:
                    if (request.Length != BitConverter.ToInt32(request, 1))
                        throw new ArgumentException("Velikost dat nesouhlasí.", "request");
                    break;
                default:
                    throw new ArgumentException("Špatný požadavek.", "request");
            }
            return typOperace;
        }

        /// <summary>
        /// Připraví požadavek ve správném formátu, včetně potřebný dat
        /// </summary>
        /// <returns>Požadavek ve správném formátu</returns>
        public static byte[] SendErrorResponse(string message)
        {
            List<byte> output = new List<byte>();
            output.Add((byte)TypOperace.Chyba);
            byte[] bytes;
            if (message != null)
            {
                bytes = Encoding.Unicode.GetBytes(message);
                output.AddRange(BitConverter.GetBytes(bytes.Length));//Délka dat
                output.AddRange(bytes);
            }
            bytes = BitConverter.GetBytes(output.Count + 4);
            output.InsertRange(1, bytes);//Celková délka dat
            return output.ToArray();
        }

        /// <summary>
        /// Zpracuje chybovou odpověď přijímající server
        /// </summary>
        /// <param name="response">Odpověď od serveru ve správném formátu protokolu</param>
        /// <exception cref="ArgumentException">Pokud jsou data nesprávně naformátována.</exception>
        /// <exception cref="Exception">Pokud na serveru nastala chyba.</exception>
        private static void AcceptErrorResponse(byte[] response)
        {
            //Je-li to chyba a velikost souhlasí
            if (response[0] == (byte)TypOperace.Chyba && BitConverter.ToInt32(response, 1) == response.Length)
            {
                //Je-li délka povolená (není pouze ID a Velikost)
                if (response.Length > 4 + 1)
                {
                    int length = BitConverter.ToInt32(response, 5);
                    string message = Encoding.Unicode.GetString(response, 9, length);
                    throw new Exception(message);
                }
                else
                    //Není velikost dat v chybě, bohužel?
                    throw new Exception("Na serveru se vyskytla nějaká chyba.");
            }
            else
                //Chyba není nerálně velká, nebo je jí zasláno ID jiné operace
                throw new ArgumentException("Chyba příchozích dat.", "response");
        }

        /// <summary>
        /// Připraví odpověď, která napoví klientovi, zda server běži pod stejný serverem.
        /// </summary>
        /// <param name="data">Pokus data sedí je to pravda.</param>
        /// <returns>Formát odpovědi: ID</returns>
        public static byte[] SendResponseConectionTest(bool data)
        {
            byte[] result = new byte[2];
            result[0] = (byte)TypOperace.Test;
            if (data == true)
                result[1] = 1;
            else
                result[1] = 0;
            return result;
        }

        /// <summary>
        /// Připraví požadavek na test serveru podle jména. Test uskutečňuje otevření
        /// pojmenovaného semaforu, pokud je to úspěšné znamená to že server může
        /// řídit.
        /// </summary>
        /// <param name="serverName">Jméno serveru, který se používá pro testování.</param>
        /// <returns>Formát požadavku: ID \ Jméno serveru v kódování Unicode.</returns>
        public static byte[] SendRequestConectionTest(string serverName)
        {
            byte[] nameBytes = Encoding.Unicode.GetBytes(serverName);
            byte[] request = new byte[nameBytes.Length + 1];
            nameBytes.CopyTo(request, 1);
            request[0] = (byte)TypOperace.Test;
            return request;
        }

        /// <summary>
        /// Zpracuje chybovou odpověď a je-li to možno odpoví na test serveru.
        /// </summary>
        /// <param name="response">Odpověď od serveru, celé bity odpovědi nesmí být poškozeny.</param>
        /// <returns>Je to stejný server.</returns>
        public static bool AcceptResponseConectionTest(byte[] response)
        {
            //Je to a chyba?
            if (response[0] == (byte)TypOperace.Chyba)
                AcceptErrorResponse(response);//Určitě v rámci protokolu..
            if (response.Length != 2)
                throw new ArgumentException("Špatná velikost dat.", "response");
            if (response[0] == (byte)TypOperace.Test)
            {
                //Pokud jsou data špatná, není možnost aby servery byli stejné.
                if (response[1] == 0)
                    return false;
                else
                    if (response[1] == 1)
                        return true;
            }
            throw new ArgumentException("Špatné ID operace.", "response");
        }

        /// <summary>
        /// Zpracuje požadavek a pokusí se získat jméno serveru ze kterého je požadavek odeslán.
        /// </summary>
        /// <param name="request">Požadavek od clienta.</param>
        /// <returns>Jméno serveru.</returns>
        public static string AcceptRequestConectionTest(byte[] request)
        {
            if (request[0] == (byte)TypOperace.Test)
            {
                return Encoding.Unicode.GetString(request, 1, request.Length - 1);
            }
            else
                throw new ArgumentException("Špatné ID operace.", "request");
        }

        /// <summary>
        /// Připraví na server požadavek o mapová data v dané oblasti a s daným filtrem.
        /// </summary>
        /// <param name="data">Data uchovávající filtr a oblast.</param>
        /// <returns> Formát požadavku : ID \ Velikost \ Koordináty(X,Y) \ Počet \ Délka \ Znak(y) ...... /(Další dotaz bez koordinátů)/.</returns>
        public static byte[] SendRequestGetData(DataStruct data)
        {
            if (data == null)
                throw new ArgumentNullException("data", "Chybí parametry pro server.");
            int length = data.atributy.GetLength(0);
            List<byte> output = new List<byte>();

            output.Add((byte)TypOperace.Data);//Do pole se přidá ID operace

            byte[] bytes = BitConverter.GetBytes(data.MinX);//Souřadnice..
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MinY);
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MaxX);
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MaxY);
            output.AddRange(bytes);

            bytes = BitConverter.GetBytes(length);//Zaslaná délka pole atributů filtru
            output.AddRange(bytes);

            for (int i = 0; i < length; i++)
            {
                int len = data.atributy[i].Length / 2;
                bytes = BitConverter.GetBytes(len);
                output.AddRange(bytes);

                for (int j = 0; j < len * 2; j++)
                {
                    bytes = Encoding.Unicode.GetBytes(data.atributy[i][j]);
                    output.AddRange(BitConverter.GetBytes(bytes.Length));//Uloží se délka
                    output.AddRange(bytes);
                    output.Add(data.atributy[i][j + 1] == "1" ? (byte)1 : (byte)0);
                    j++;
                }
            }
            bytes = BitConverter.GetBytes(output.Count + 4);
            output.InsertRange(1, bytes);

            return output.ToArray();
        }

        /// <summary>
        /// Získá data ze serveru překonvertované na správný formát.
        /// </summary>
        /// <param name="request">Zaslaná data ze serveru v daném formátu protokolu.</param>
        /// <returns>Informace je ve správném formátu ze serveru.</returns>
        public static DataStruct AcceptRequestGetData(byte[] request)
        {
            if (request[0] != (byte)TypOperace.Data)
                throw new ArgumentException("Špatné ID operace.", "request");

            int index = 4 * 8 + 4 + 1;

            DataStruct info = new DataStruct();
            info.MinX = BitConverter.ToDouble(request, 4 + 1);
            info.MinY = BitConverter.ToDouble(request, 1 * 8 + 4 + 1);
            info.MaxX = BitConverter.ToDouble(request, 2 * 8 + 4 + 1);
            info.MaxY = BitConverter.ToDouble(request, 3 * 8 + 4 + 1);

            int length = NactiPocet(request, index, 4, "request");
            index += 4;
            info.atributy = new string[length][];
            for (int i = 0; i < length; i++)
            {
                int len = NactiPocet(request, index, 4 + 1, "request") * 2;
                index += 4;
                info.atributy[i] = new string[len];
                for (int j = 0; j < len; j++)
                {
                    int delkaTextu = NactiPocet(request, index, 1, "request");
                    index += 4;
                    info.atributy[i][j] = Encoding.Unicode.GetString(request, index, delkaTextu);
                    index += delkaTextu;
                    info.atributy[i][j + 1] = request[index] == 1 ? "1" : "0";
                    index += 1;
                    j++;
                }
            }
            return info;
        }

        /// <summary>
        /// Přečte počet položek a ověří, že se tolik položek dané minimální velikosti
        /// vejde do zbývajících dat.
        /// </summary>
        private static int NactiPocet(byte[] data, int index, int velikostPolozky, string paramName)
        {
            int pocet = BitConverter.ToInt32(data, index);
            if (pocet < 0 || pocet > (data.Length - index - 4) / velikostPolozky)
                throw new ArgumentException("Špatná velikost dat.", paramName);
            return pocet;
        }

        /// <summary>
        /// Připraví na server odpověd s mapová daty v daném formátu.
        /// </summary>
        /// <param name="dataSet">Data příslušných objektů.</param>
        /// <returns>Formát odpovědi je: ID \ Velikost\ Počet vrstev\ počet objektů \ 
        /// Délka textu \ text \ typ objektu \ {Souřadnice.X,Souřadnice.Y ... } /(informace o další vrstvě..)/ </returns>
        public static byte[] SendResponseGetData(MapDataSet dataSet)
        {
            if (dataSet == null)
                throw new ArgumentNullException("dataSet", "Nelze zaslat klientovi prázdná data");
            List<byte> output = new List<byte>();
            output.Add((byte)TypOperace.Data);//Do pole se přidá ID operace

            byte[] bytes = BitConverter.GetBytes(dataSet.Vrstvy.Count);//Kolik datasetů je zasláno
            output.AddRange(bytes);
            for (int i = 0; i < dataSet.Vrstvy.Count; i++)
            {
                bytes = Encoding.Unicode.GetBytes(dataSet.Vrstvy[i].Nazev);
                output.AddRange(BitConverter.GetBytes(bytes.Length));
                output.AddRange(bytes);

                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty.Count);
                output.AddRange(bytes);
                for (int j = 0; j < dataSet.Vrstvy[i].Objekty.Count; j++)
                {
                    output.Add((byte)dataSet.Vrstvy[i].Objekty[j].TypObj);

                    int count = dataSet.Vrstvy[i].Objekty[j].PocetBodu();
                    bytes = BitConverter.GetBytes(count);
                    output.AddRange(bytes);

                    switch (dataSet.Vrstvy[i].Objekty[j].NadTypObj)
                    {
                        case NadTypObjektu.Jednoduche:
                            for (int k = 0; k < count; k++)
                            {
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].X);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].Y);
                                output.AddRange(bytes);
                            }
                            break;
                        case NadTypObjektu.Meritko:
                            bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].MinM);
                            output.AddRange(bytes);
                            bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].MaxM);
                            output.AddRange(bytes);

                            for (int k = 0; k < count; k++)
                            {
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].X);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].Y);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Meritka[k]);
                                output.AddRange(bytes);
                            }
                            break;
                        case NadTypObjektu.Zetko:
                            bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].MinM);
                            output.AddRange(bytes);
                            bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].MaxM);
                            output.AddRange(bytes);
                            for (int k = 0; k < count; k++)
                            {
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].X);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Souradnice[k].Y);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].Meritka[k]);
                                output.AddRange(bytes);
                                bytes = BitConverter.GetBytes(dataSet.Vrstvy[i].Objekty[j].ZSouradnice[k]);
                                output.AddRange(bytes);
                            }
                            break;
                    }
                }
            }
            bytes = BitConverter.GetBytes(output.Count + 4);
            output.InsertRange(1, bytes);//Celková délka dat

            return output.ToArray();
        }

        /// <summary>
        /// Zpracuje mapová data od serveru.
        /// </summary>
        /// <param name="response">Zpráva od serveru ve správném formátu protokolu.</param>
        /// <returns>Mapová data od serveru.</returns>
        public static MapDataSet AcceptResponseGetData(byte[] response)
        {
            int i = 1 * 4 + 1;
            MapDataSet dataSet = new MapDataSet();
            if (response[0] == (byte)TypOperace.Chyba)
                AcceptErrorResponse(response);//Určitě v rámci protokolu..
            if (response[0] != (byte)TypOperace.Data)
                throw new ArgumentException("Špatné ID operace.", "response");
            if (BitConverter.ToInt32(response, 1) != response.Length)
                throw new ArgumentException("Špatná velikost dat.", "response");

            int pocetVrstev = BitConverter.ToInt32(response, i);
            i += 4;
            for (int v = 0; v < pocetVrstev; v++)
            {
                //Jméno
                int length = BitConverter.ToInt32(response, i);
                i += 4;
                MapData dt = new MapData(Encoding.Unicode.GetString(response, i, length));
                i += length;

                int pocet = BitConverter.ToInt32(response, i);
                i += 4;
                for (int j = 0; j < pocet; j++)
                {
                    byte typObjektu = response[i];
                    i++;
                    //Počet bodů
                    MapDataRecord dataRecord = new MapDataRecord(BitConverter.ToInt32(response, i), typObjektu);
                    i += 4;
                    switch (dataRecord.NadTypObj)
                    {
                        case NadTypObjektu.Nedefinovano:
                            break;
                        case NadTypObjektu.Jednoduche:
                            #region Jednoduche
                            for (int k = 0; k < dataRecord.PocetBodu(); k++)
                            {
                                PointD point = new PointD();
                                point.X = BitConverter.ToDouble(response, i);
                                i += 8;
                                point.Y = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.Souradnice[k] = point;
                            }
                            break;
                        #endregion
                        case NadTypObjektu.Meritko:
                            #region Meritko
                            dataRecord.MinM = BitConverter.ToDouble(response, i);
                            i += 8;
                            dataRecord.MaxM = BitConverter.ToDouble(response, i);
                            i += 8;
                            for (int k = 0; k < dataRecord.PocetBodu(); k++)
                            {
                                PointD point = new PointD();
                                point.X = BitConverter.ToDouble(response, i);
                                i += 8;
                                point.Y = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.Meritka[k] = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.Souradnice[k] = point;
                            }
                            #endregion
                            break;
                        case NadTypObjektu.Zetko:
                            #region Zetko
                            dataRecord.MinM = BitConverter.ToDouble(response, i);
                            i += 8;
                            dataRecord.MaxM = BitConverter.ToDouble(response, i);
                            i += 8;
                            for (int k = 0; k < dataRecord.PocetBodu(); k++)
                            {
                                PointD point = new PointD();
                                point.X = BitConverter.ToDouble(response, i);
                                i += 8;
                                point.Y = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.Meritka[k] = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.ZSouradnice[k] = BitConverter.ToDouble(response, i);
                                i += 8;
                                dataRecord.Souradnice[k] = point;
                            }
                            #endregion
                            break;
                    }
                    dt.Objekty.Add(dataRecord);
                }
                dataSet.Vrstvy.Add(dt);
            }
            return dataSet;
        }

        public static byte[] SendRequestGetLayers()
        {
            byte[] request = new byte[1];
            request[0] = (byte)TypOperace.Info;
            return request;
        }

        public static byte[] SendResponseGetLayers(DataKDispozici data)
        {
            if (data == null)
                throw new ArgumentNullException("data", "Nelze zaslat klientovi prázdná data");
            List<byte> output = new List<byte>();
            output.Add((byte)TypOperace.Info);
            int length = data.atributy.GetLength(0);
            byte[] bytes = BitConverter.GetBytes(length);
            output.AddRange(bytes);
            for (int i = 0; i < length; i++)
            {
                int length2 = data.atributy[i].Length;
                bytes = BitConverter.GetBytes(length2);
                output.AddRange(bytes);
                for (int j = 0; j < length2; j++)
                {
                    bytes = Encoding.Unicode.GetBytes(data.atributy[i][j]);
                    output.AddRange(BitConverter.GetBytes(bytes.Length));
                    output.AddRange(bytes);
                }
            }
            bytes = BitConverter.GetBytes(data.MinX);
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MinY);
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MaxX);
            output.AddRange(bytes);
            bytes = BitConverter.GetBytes(data.MaxY);
            output.AddRange(bytes);

            bytes = BitConverter.GetBytes(output.Count + 4);
            output.InsertRange(1, bytes);
            return output.ToArray();
        }

        public static DataKDispozici AcceptResponseGetLayers(byte[] response)
        {
            string[][] result;
            DataKDispozici data = new DataKDispozici();

            int i = 2 * 4 + 1;
            if (response[0] == (byte)TypOperace.Chyba)
                AcceptErrorResponse(response);//Určitě v rámci protokolu..
            if (BitConverter.ToInt32(response, 1) != response.Length)
                throw new ArgumentException("Příchozí data nemají správnou velikost", "response");
            if (response[0] != (byte)TypOperace.Info)
                throw new ArgumentException("Špatné ID operace.", "response");

            int length = BitConverter.ToInt32(response, 5);
            if (length == 0)
                throw new ArgumentException("Na serveru se nenachází žádné mapové soubory.", "response");
            result = new string[length][];
            for (int j = 0; j < length; j++)
            {
                int length2 = BitConverter.ToInt32(response, i);
                i += 4;
                result[j] = new string[length2];
                for (int k = 0; k < length2; k++)
                {
                    int delkaTextu = BitConverter.ToInt32(response, i);
                    i += 4;
                    result[j][k] = Encoding.Unicode.GetString(response, i, delkaTextu);
                    i += delkaTextu;
                }
            }
            data.MinX = BitConverter.ToDouble(response, i);
            i += 8;
            data.MinY = BitConverter.ToDouble(response, i);
            i += 8;
            data.MaxX = BitConverter.ToDouble(response, i);
            i += 8;
            data.MaxY = BitConverter.ToDouble(response, i);
            i += 8;

            data.atributy = result;
            return data;
        }
    }
}
