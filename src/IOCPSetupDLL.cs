/*
 * Console tool that adds or removes an "IOCP DLL" Launch.Addon entry in a per-user dll.xml add-on
 * list, printing Spanish or English messages depending on the current culture. It picks the folder
 * from the Windows major and minor version, checks that dll.xml exists there, and loads the file
 * into an XmlDocument. A first pass over the Launch.Addon elements finds an existing entry and,
 * with "/u", empties it. A second pass then either fills the first empty Launch.Addon or appends a
 * new one. Every path that gets past the file check ends with a one-second-per-dot countdown
 * before exit.
 */
using System;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Threading;



namespace IOCPSetupDLL
{
    class Program
    {
        /// <summary>
        /// Runs the whole install or uninstall in one pass; the order matters because the first XML
        /// pass sets the flags that decide whether the second, writing pass runs.
        /// </summary>
        static void Main(string[] args)
        {
            OperatingSystem operatingSystem = Environment.OSVersion;
            string fileXmlPath = "";
            string fileXmlPath2 = "";
            string xmlFile = "dll.xml";
            // If USERNAME is unset this is null, and string concatenation treats null as empty, so
            // the paths below would lack the user segment.
            string userName = Environment.GetEnvironmentVariable("USERNAME");
            bool configFileExists = false;
            bool iocp4fsxEntryExists = false;
            bool uninstallExistingInstall = false;
            bool launchAddonEntryExist = false;
            // Only the exact value "es" selects Spanish text; every other language, including an
            // empty name, gets English.
            string systemLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;


            Console.WriteLine("IOCPServer for FSX Installer 1.0 (Sep. 2009) by Fabrikam Studio");
          
            // Only the exact argument "/u" switches to uninstall mode; every argument is echoed
            // and any other value has no further effect.
            foreach (string cmd_line_param in args)
            {
                Console.WriteLine("Parametros/Parameters: " + cmd_line_param);
                if (cmd_line_param == "/u")
                    uninstallExistingInstall = true;
            }

            // For a major version with no matching case, both paths stay empty and the later
            // existence checks look for dll.xml relative to the current directory.
            switch (operatingSystem.Version.Major)
            {
                case 3:
                    if (systemLanguage == "es")
                        Console.WriteLine("Windows NT 3.51 - PLATAFORMA NO COMPATIBLE");
                    else
                        Console.WriteLine("Windows NT 3.51 - PLATFORM NOT SUPPORTED");
                    break;
                case 4:
                    if (systemLanguage == "es")  
                        Console.WriteLine("Windows NT 4.0 - PLATAFORMA NO COMPATIBLE");
                    else
                        Console.WriteLine("Windows NT 4.0 - PLATFORM NOT SUPPORTED");
                    break;
                case 5:
                    // Version 5.0 is rejected; any other 5.x minor version takes the XP branch,
                    // which is the only one that sets a second candidate folder.
                    if (operatingSystem.Version.Minor == 0) 
                        {
                            if (systemLanguage == "es")
                                Console.WriteLine("Windows 2000 - PLATAFORMA NO COMPATIBLE");
                            else
                                Console.WriteLine("Windows 2000 - PLATFORM NOT SUPPORTED");
                        }
                    else
                        {
                            if (systemLanguage == "es")
                            {
                                Console.WriteLine("Windows XP: Plataforma compatible\n");
                                Console.WriteLine("Buscando fichero de configuracion: " + xmlFile + " en C:\\Documents and settings\\" + userName + "\\Application Data\\Microsoft\\FSX y en C:\\Documents and settings\\" + userName + "\\Datos de Programa\\Microsoft\\FSX\\");
                                fileXmlPath = "C:\\Documents and settings\\" + userName + "\\Application Data\\Microsoft\\FSX\\";
                                fileXmlPath2 = "C:\\Documents and settings\\" + userName + "\\Datos de Programa\\Microsoft\\FSX\\";
                            }
                            else
                            {
                                Console.WriteLine("Windows XP: Supported Platform\n");
                                Console.WriteLine("Searching for configuration file: " + xmlFile + " in C:\\Documents and settings\\" + userName + "\\Application Data\\Microsoft\\FSX and in C:\\Documents and settings\\" + userName + "\\Datos de Programa\\Microsoft\\FSX\\");
                                fileXmlPath = "C:\\Documents and settings\\" + userName + "\\Application Data\\Microsoft\\FSX\\";
                                fileXmlPath2 = "C:\\Documents and settings\\" + userName + "\\Datos de Programa\\Microsoft\\FSX\\";
                            }
                        }
                    break;
                // Every 6.x version takes this branch and uses the per-user roaming folder.
                case 6:
                    if (systemLanguage == "es")
                        {
                            Console.WriteLine("Windows Vista: Plataforma compatible");
                            Console.WriteLine("Buscando fichero de configuracion: " + xmlFile + " en C:\\Users\\" + userName + "\\AppData\\Roaming\\Microsoft\\FSX\\");
                            fileXmlPath = "C:\\Users\\" + userName + "\\AppData\\Roaming\\Microsoft\\FSX\\";
                        }
                    else
                        {
                            Console.WriteLine("Windows Vista: Supported Platform");
                            Console.WriteLine("Searching for configuration file: " + xmlFile + " in C:\\Users\\" + userName + "\\AppData\\Roaming\\Microsoft\\FSX\\");
                            fileXmlPath = "C:\\Users\\" + userName + "\\AppData\\Roaming\\Microsoft\\FSX\\";
                        }
                    break;
            }

            Console.WriteLine("Idioma/Language: " + systemLanguage);

            // The second folder wins whenever it holds dll.xml. Outside the XP branch fileXmlPath2
            // is empty, so this tests dll.xml in the current directory, and a hit makes that
            // relative file the one used.
            if (File.Exists(fileXmlPath2 + xmlFile))
                fileXmlPath = fileXmlPath2;

            if (File.Exists(fileXmlPath + xmlFile))
            {
                if (systemLanguage == "es")
                    Console.WriteLine("Fichero de configuracion dll.xml encontrado");
                else
                    Console.WriteLine("dll.xml configuration file found");
                configFileExists = true;
            }
            else
            {
                if (systemLanguage == "es")
                    Console.WriteLine("Fichero de configuracion dll.xml NO encontrado");
                else
                    Console.WriteLine("dll.xml configuration file NOT found");

            }


            // Without a config file nothing is written; the tool only waits and returns.
            if (!configFileExists)
            {
                if (systemLanguage == "es")
                    Console.WriteLine("Saliendo en 8 segundos.");
                else
                    Console.WriteLine("Exiting in 8 seconds.");
                // Eight one-second pauses, each followed by a dot, match the "8 seconds" message.
                Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write(".");
                return;
            }


            XmlDocument xmlDocument = new XmlDocument();
            // Load throws on a malformed file; nothing here catches it.
            xmlDocument.Load(fileXmlPath + xmlFile);

            //Search for SimBase.Document element in the file

            XmlNodeList simBaseElements = xmlDocument.GetElementsByTagName("SimBase.Document");
            // Only Launch.Addon elements under the first SimBase.Document element are examined,
            // searched at any depth below it.
            XmlNodeList launchAddonElements = ((XmlElement)simBaseElements[0]).GetElementsByTagName("Launch.Addon");

            foreach (XmlElement launchAddon in launchAddonElements)
            {
                // An element with no children is treated as the empty shell an earlier "/u" run
                // leaves behind (see RemoveAll below). It is skipped here and may be refilled by
                // the install pass.
                if (launchAddon.ChildNodes.Count == 0)
                {
                    launchAddonEntryExist = true;
                    Console.WriteLine("Detectada desinstalacion anterior/Previous uninstall detected.");
                    continue;
                }

                // An entry counts as installed only when its first child's text is exactly "IOCP
                // DLL"; a differently ordered or whitespace-preserving element would not match.
                if (launchAddon.FirstChild.InnerText == "IOCP DLL")
                {
                    iocp4fsxEntryExists = true;
                    if (uninstallExistingInstall)
                    {
                        Console.WriteLine("IOCP DLL encontrado/found, /u parameter present, uninstalling IOCP DLL");
                        // RemoveAll drops the children and attributes but keeps the Launch.Addon
                        // element itself, which is why later runs see empty elements.
                        launchAddon.RemoveAll();
                    }
                }
            }
            // The file is saved after the first pass even when nothing changed.
            xmlDocument.Save(fileXmlPath + xmlFile);
            // The install branch runs only when no matching entry was found and "/u" was not
            // given. With "/u" and a match, the entry was already emptied above, and control falls
            // through to the final countdown without another message.
            if ((!iocp4fsxEntryExists) && (!uninstallExistingInstall))
            {
                if (systemLanguage == "es")
                {
                    Console.WriteLine("Se va a introducir la siguiente informacion en el fichero " + xmlFile + ": ");
                    Console.WriteLine("<Launch.Addon>");
                    Console.WriteLine("<Name>IOCP DLL</Name>");
                    Console.WriteLine("<Disabled>False</Disabled>");
                    Console.WriteLine("<ManualLoad>False</ManualLoad>");
                    Console.WriteLine("<Path>.\\Modules\\iocp4fsx.dll</Path>");
                    Console.WriteLine("</Launch.Addon>");
                    Console.WriteLine("Escribiendo configuracion...");
                }
                else
                {
                    Console.WriteLine("Next lines will be written to configuration file " + xmlFile + ": ");
                    Console.WriteLine("<Launch.Addon>");
                    Console.WriteLine("<Name>IOCP DLL</Name>");
                    Console.WriteLine("<Disabled>False</Disabled>");
                    Console.WriteLine("<ManualLoad>False</ManualLoad>");
                    Console.WriteLine("<Path>.\\Modules\\iocp4fsx.dll</Path>");
                    Console.WriteLine("</Launch.Addon>");
                    Console.WriteLine("Writing config file...");
                }

                // Five one-second pauses with dots before writing; the last dot ends the line.
                Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write("."); Thread.Sleep(1000); Console.Write(".\n");

                if (!uninstallExistingInstall)
                {

                    XmlNodeList simBaseNodes = xmlDocument.GetElementsByTagName("SimBase.Document");
                    // The query runs again so the loop sees the document after the first pass's
                    // changes.
                    XmlNodeList launchAddonNodes = ((XmlElement)simBaseNodes[0]).GetElementsByTagName("Launch.Addon");





                    // Reuses the first empty Launch.Addon and stops. Each non-empty element resets
                    // the flag to false, so after the loop the flag is true only if an element was
                    // filled. Example: with elements [full, empty, full], the first sets false,
                    // the second is filled and breaks with true, and no new element is created.
                    foreach (XmlElement launchAddon in launchAddonNodes)
                    {
                        if (launchAddon.ChildNodes.Count == 0)
                        {


                            launchAddonEntryExist = true;
                            XmlElement enName = xmlDocument.CreateElement("Name");
                            XmlText enValueName = xmlDocument.CreateTextNode("IOCP DLL");
                            enName.AppendChild(enValueName);
                            launchAddon.AppendChild(enName);
                            XmlElement enDisabled = xmlDocument.CreateElement("Disabled");
                            XmlText enValueDisabled = xmlDocument.CreateTextNode("False");
                            enDisabled.AppendChild(enValueDisabled);
                            launchAddon.AppendChild(enDisabled);
                            XmlElement enManualLoad = xmlDocument.CreateElement("ManualLoad");
                            XmlText enValueManualLoad = xmlDocument.CreateTextNode("False");
                            enManualLoad.AppendChild(enValueManualLoad);
                            launchAddon.AppendChild(enManualLoad);
                            XmlElement enPath = xmlDocument.CreateElement("Path");
                            XmlText enValuePath = xmlDocument.CreateTextNode(".\\Modules\\iocp4fsx.dll");
                            enPath.AppendChild(enValuePath);
                            launchAddon.AppendChild(enPath);
                            // The file is saved as soon as the reused element is filled, so the
                            // append block below is skipped.
                            xmlDocument.Save(fileXmlPath + xmlFile);
                            break;
                    }
                        else
                            launchAddonEntryExist = false;

                    }
                    // Reached when no empty element existed, including when there were no
                    // Launch.Addon elements at all, since the flag then keeps its false value from
                    // the first pass.
                    if (!launchAddonEntryExist)
                    {

                        XmlElement newLaunchAddon = xmlDocument.CreateElement("Launch.Addon");
                        XmlElement newLaAddonNameTag = xmlDocument.CreateElement("Name");
                        XmlText newLaAddonNameValue = xmlDocument.CreateTextNode("IOCP DLL");
                        newLaAddonNameTag.AppendChild(newLaAddonNameValue);
                        newLaunchAddon.AppendChild(newLaAddonNameTag);

                        // The new element goes under the document's root element, not under the
                        // SimBase.Document node searched above, unless that node is the root.
                        xmlDocument.DocumentElement.AppendChild(newLaunchAddon);

                        XmlElement enTagDisabled = xmlDocument.CreateElement("Disabled");
                        XmlText enValueDisabled = xmlDocument.CreateTextNode("False");
                        enTagDisabled.AppendChild(enValueDisabled);
                        newLaunchAddon.AppendChild(enTagDisabled);

                        // Appending a node already in the tree first removes it from its old
                        // place, so these repeated calls leave one copy at the end of the root's
                        // children.
                        xmlDocument.DocumentElement.AppendChild(newLaunchAddon);

                        XmlElement enTagManualLoad = xmlDocument.CreateElement("ManualLoad");
                        XmlText enValueManualLoad = xmlDocument.CreateTextNode("False");
                        enTagManualLoad.AppendChild(enValueManualLoad);
                        newLaunchAddon.AppendChild(enTagManualLoad);

                        xmlDocument.DocumentElement.AppendChild(newLaunchAddon);

                        XmlElement enTagPath = xmlDocument.CreateElement("Path");
                        XmlText enValuePath = xmlDocument.CreateTextNode(".\\Modules\\iocp4fsx.dll");
                        enTagPath.AppendChild(enValuePath);
                        newLaunchAddon.AppendChild(enTagPath);

                        xmlDocument.DocumentElement.AppendChild(newLaunchAddon);
                        // This save writes the appended entry; the earlier save in the first pass
                        // did not contain it.
                        xmlDocument.Save(fileXmlPath + xmlFile);

                    }
                }

                if (systemLanguage == "es")
                    Console.WriteLine("Fichero de Configuracion Grabado.\nSaliendo en 8 segundos...\n");
                else
                    Console.WriteLine("Config File saved.\nExiting in 8 seconds...\n");
            }
            else
                if (!uninstallExistingInstall)
                {
                    // Reached when a matching entry already exists and "/u" was not given; the
                    // file is left as the first pass saved it.
                    if (systemLanguage == "es")
                        Console.WriteLine("IOCP DLL Addon enontrado.\nNo se necesitan cambios en el fichero.\nSi esta reinstalando IOCP ejectue este este programa con el parametro /u.\nSaliendo en 8 segundos...\n");
                    else
                        Console.WriteLine("IOCP DLL Addon found.\nChanges not needed in config file.\nIf you are reinstalling IOCP exectue this program appending /u parameter.\nExiting in 8 seconds...\n");
                }
             
            // Final eight-second countdown shared by the install, uninstall and already-installed
            // paths. Only the missing-file path returns before this point.
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");
            Thread.Sleep(1000); 
            Console.Write(".");

        }
    }
}
