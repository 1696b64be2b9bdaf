/*
 * Reads delimited tokens from a StreamReader one character at a time and parses them as floats,
 * ints or strings, alongside a cross-product helper. Each reader consumes its terminating
 * separator or line break, so successive calls walk along a line. Number parsing depends on the
 * comma decimal separator set in the constructor.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.IO;
using System.Globalization;

namespace DirXModule
{
    class ServiceCollection
    {
        public char int_separator = ' ';
        public char float_separator = ' ';
        public char string_separator = ';';
        //3DS file formát nečíta použitím CultureInfo.InvariantCulture. Aj .NET Framework nastavuje inú kultúru pre SK. 
        public CultureInfo culture = CultureInfo.CreateSpecificCulture("sk-SK");
        public ServiceCollection()
        {
            // Pairs with the dot-to-comma replacement in the readers, so "1.5" becomes "1,5" and
            // parses as 1.5.
            culture.NumberFormat.NumberDecimalSeparator = ",";            
        }
        #region Песпециалізовані математичні функції
        public Vector3 CrossProduct(Vector3 u, Vector3 v)
        {
            // Standard right-handed cross product, e.g. u=(1,0,0) and v=(0,1,0) give (0,0,1).
            Vector3 normal = new Vector3((u.Y * v.Z - u.Z * v.Y), (u.Z * v.X - u.X * v.Z), (u.X * v.Y - u.Y * v.X));
            return normal;
        }
        #endregion
        #region Низькорівневе читання файлу
        //читає число
        public float ReadFNumber(StreamReader rfile)
        {
            int ch = rfile.Read();
            string number = "";
            // Stops at end of stream, the separator, CR or LF, and the stopping character is
            // consumed, not returned.
            while (ch != -1 && ch != float_separator && ch != '\r' && ch != '\n')
            {
                number += string.Format("{0}", (char)ch);
                ch = rfile.Read();                
            }
            number = number.Replace('.',','); 
            // An empty token makes float.Parse throw a FormatException.
            return float.Parse(number, culture);
        }
        //читає число
        public int ReadINumber(StreamReader rfile)
        {
            int ch = rfile.Read();
            string number = "";
            while (ch != -1 && ch != int_separator && ch != '\r' && ch != '\n')
            {
                number += string.Format("{0}", (char)ch);
                ch = rfile.Read();                
            }
            number = number.Replace('.', ',');
            return int.Parse(number, culture);
        }
        //читає рядок
        public string ReadString(StreamReader rfile)
        {
            int ch = rfile.Read();
            string scanner = "";
            // Unlike the number readers, spaces are kept inside the returned text.
            while (ch != -1 && ch != string_separator && ch != '\r' && ch !='\n')
            {
                scanner += string.Format("{0}", (char)ch);
                ch = rfile.Read();                
            }
            return scanner;
        }
        #endregion
    }
}
