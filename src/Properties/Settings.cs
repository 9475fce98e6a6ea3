/*
 * Persists a window string and two colors to Setting.xml under App.WorkPath, reached through the
 * shared Default instance. LoadSetting hands the reader to GetSettings at the first element, and
 * GetSettings fills the fields until the closing Settings tag. If the file fails to load, the
 * values come from the current user's registry instead. Errors in every load and save path are
 * swallowed, so the existing values stay.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Media;
using ControlLibrary;

namespace Emblem.Properties {
    internal sealed class Settings : ViewModelBase {
        /// <summary>
        /// This registry subkey under HKEY_CURRENT_USER is read only as the fallback when the XML
        /// file cannot be loaded.
        /// </summary>
        const string app = @"Software\MelvoLia\Emblem";
        const string _strFileName = @"Setting.xml";
        int Version;

		public static Settings Default {
			get {
				return defaultInstance;
			}
		}

		public string MainWindow { get; set; } = string.Empty;
        public Color PaintColor { get; set; } = Colors.White;
        public Color BackColor { get; set; } = Colors.White;

        public Settings() {
        }

        private void LoadRegistry() {
            try {
                // OpenSubKey returns null for a missing key, so GetValue then throws and the empty
                // catch keeps the values already set.
                using (RegistryKey keyHKUCompany = Registry.CurrentUser.OpenSubKey(app)) {
                    MainWindow = (string)keyHKUCompany.GetValue("Window", MainWindow);
                    // The registry default string matches the opaque white starting color.
                    PaintColor = Libs.CheckValue((string)keyHKUCompany.GetValue("PaintColor", "#FFFFFFFF"), this.PaintColor);
                    BackColor = Libs.CheckValue((string)keyHKUCompany.GetValue("BackColor", "#FFFFFFFF"), this.BackColor);
                }

            } catch {
            }
        }

        public void SaveSetting() {
            XmlWriterSettings set = new XmlWriterSettings();
            set.Indent = true;
            set.IndentChars = "    ";
            string fileName = Path.Combine(App.WorkPath, _strFileName);

            try {
                // The element names written here must match the switch in GetSettings for the file
                // to load back.
                using (XmlWriter writer = XmlWriter.Create(fileName, set)) {
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));
                    writer.WriteElementString("Window", this.MainWindow);
                    writer.WriteElementString("PaintColor", string.Format("{0}", PaintColor));
                    writer.WriteElementString("BackColor", string.Format("{0}", BackColor));
                    writer.WriteEndElement();
                }

            } catch {
            }
        }

        public void LoadSetting() {
            string fileName = Path.Combine(App.WorkPath, _strFileName);

            try {
                using (XmlReader reader = XmlReader.Create(fileName)) {
                    while (reader.Read()) {
                        if (reader.NodeType == XmlNodeType.Element) {
                            // Reached on the root element; GetSettings then consumes the reader up
                            // to the root's end tag.
                            GetSettings(reader);
                        }
                    }
                }

            } catch {
                // A missing file and malformed XML both land here; fields read before the failure
                // stay unless registry values replace them.
                LoadRegistry();
            }
        }

        private void GetSettings(XmlReader reader) {

            while (reader.Read()) {
                // Stopping at the Settings end tag returns control to LoadSetting's loop, and
                // element names not in the switch are passed over.
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == "Settings") {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.Name) {
                        case "Version":
                            this.Version = Libs.CheckValue(reader.ReadString(), this.Version);
                            break;

                        case "Window":
                            this.MainWindow = Libs.CheckValue(reader.ReadString(), this.MainWindow);
                            break;

                        case "PaintColor":
                            this.PaintColor = Libs.CheckValue(reader.ReadString(), this.PaintColor);
                            break;

                        case "BackColor":
                            this.BackColor = Libs.CheckValue(reader.ReadString(), this.BackColor);
                            break;
                    }
                }
            }
        }

        private static Settings defaultInstance = new Settings();
    }
}
