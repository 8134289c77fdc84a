/*
 * Loads a patcher configuration from an XML file and copies seven required text values, each read
 * from a child of the root element, into properties. PatcherVersion is set to 999 and not read
 * from the file. BundleVersion defaults to 1 unless an integer bundleVersion element is present.
 * If any required element is missing, the constructor logs an error and throws an exception that
 * shows the expected layout.
 */
using System;
using System.Xml;
using OfflinePatcher.Core;

namespace OfflinePatcher.Model;

public class Configuration
{
    private readonly XmlDocument xmlDocument;
    
    public string NewsUrl { get; set; }
    public string GameName { get; set; }
    public string PublisherUrl { get; set; }
    public string GameUrl { get; set; }
    public string GameExe { get; set; }
    public string ProductKey { get; set; }
    public string DefRegPath { get; set; }
    public int PatcherVersion { get; set; }
    public int BundleVersion { get; set; }

    /// <summary>
    /// Leaves every property null or zero and the XML document unset, so nothing is loaded.
    /// </summary>
    public Configuration() {}

    public Configuration(string path)
    {
        xmlDocument = new XmlDocument();
        // Load runs outside the try block, so a missing file or malformed XML propagates as its
        // own exception rather than as the formatted message below.
        xmlDocument.Load(path);

        try
        {
            // The indexers return null for an absent element, so a missing root or child throws on
            // InnerText and lands in the outer catch.
            GameExe = xmlDocument["root"]["game_exe"].InnerText;
            ProductKey = xmlDocument["root"]["product_key"].InnerText;
            DefRegPath = xmlDocument["root"]["reg_path"].InnerText;
            GameUrl = xmlDocument["root"]["game_url"].InnerText;
            PublisherUrl = xmlDocument["root"]["publisher_url"].InnerText;
            GameName = xmlDocument["root"]["game_name"].InnerText;
            NewsUrl = xmlDocument["root"]["news_url"].InnerText;

            PatcherVersion = 999;
            BundleVersion = 1;
            // An absent bundleVersion element keeps the default 1, and so does text that does not
            // parse as an integer, such as "v2".
            if (xmlDocument["root"]["bundleVersion"] != null)
            {
                try
                {
                    if (int.TryParse(xmlDocument["root"]["bundleVersion"].InnerText, out var value))
                        BundleVersion = value;
                }
                catch
                {
                    LogHelper.LogWarning("Exception : не указана версия бандловой системы.");
                }
            }
        }
        catch
        {
            LogHelper.LogError("Проблема в файле конфигурации");
            throw new Exception("configuration.xml is wrong formatted. Right is:\n\n" +
                                "<?xml version=\"1.0\" encoding=\"utf - 8\"?>\n" +
                                "<root xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n" +
                                "   <news_url>http://publisher.example/</news_url>\n" +
                                "   <game_name>TestGame</game_name>\n" +
                                "   <publisher_url>http://publisher.example/</publisher_url>\n" +
                                "   <game_url>http://publisher.example</game_url>\n" +
                                "   <game_exe>Test.exe</game_exe>\n" +
                                "   <product_key>4 symbols of product key</product_key>\n" +
                                "   <patcherVersion>Current version of patcher program (int) </patcherVersion>\n" +
                                "</root>");
        }
    }
}
