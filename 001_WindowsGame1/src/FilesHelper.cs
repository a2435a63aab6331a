using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.IO;
using System.Security;

using System.Xaml;
using System.Xml;
using System.Windows.Markup;
using WindowsGame1.CityXaml_1_0_7;
using System.IO.Packaging;

namespace WindowsGame1
{
    public class FilesHelper
    {
        static Uri uri = new Uri("/Content/City.xaml", UriKind.Relative);

        /// <summary>
        /// Converts game state into a format that can later be read by the DeserializeCity method.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="fileName"></param>
        public static void SerializeCity(WindowsGame1.CityXaml_1_0_7.City city, string fileName)
        {
            using (Package package = Package.Open(fileName, FileMode.Create))
            {
                Stream str = package.CreatePart(uri, "text/xml", CompressionOption.Normal).GetStream();
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                xws.NewLineChars = System.Environment.NewLine;
                xws.NewLineHandling = NewLineHandling.Replace;
                XmlWriter xw = XmlWriter.Create(str, xws);
                try
                {
                    XamlServices.Save(xw, city);
                }
                catch (ArgumentNullException)
                {
                    throw;
                }
                catch (SecurityException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
                finally { str.Close(); }
            }
        }

        /// <summary>
        /// Returns variable of type City
        /// </summary>
        public static CityXaml_1_0_7.City DeserializeCity(string fileName)
        {
            CityXaml_1_0_7.City city = null;
            using (Package package = Package.Open(fileName, FileMode.Open))
            {
                Stream s = package.GetPart(uri).GetStream();
                try
                {
                    Object o = XamlServices.Load(s);

                    if (o is CityXaml_1_0_7.City)
                        city = (CityXaml_1_0_7.City)o;
                    else if (o is CityXaml_1_0_7.City.ICanUpgradeFileFormat)
                        city = (o as CityXaml_1_0_7.City.ICanUpgradeFileFormat).Upgrade();
                    else
                        throw new Exception("Not a recognized file format.");
                }
                catch (ArgumentNullException ane)
                {
                    throw new Exception("Error opening saved traffic game: " + ane.Message, ane);
                }
                catch (System.Xaml.XamlObjectWriterException xe)
                {
                    throw new Exception("Error opening saved traffic game: " + xe.Message, xe);
                }
                catch (Exception e)
                {
                    throw new Exception("Error opening saved traffic game: " + e.Message, e);
                }
                finally
                {
                    s.Close();
                }
            }

            city.FileName = fileName;
            city.Fixup();

            return city;
        }
    }
}
