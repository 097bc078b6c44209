using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Autofac;

using Xamarin.Essentials;
using System.Collections;

namespace Velmeto.Apps.EAS3
{
    public class ProtocolService : IProtocolService
    {
        protected ConcurrentQueue<string> mItems = new ConcurrentQueue<string>();

        #region IProtocol-Implementierung

        /// <summary>
        /// Fügt dem lokalen Protokoll den übergebenen Eintrag hinzu.
        /// </summary>
        /// <param name="item">Eintrag für das Protokoll.</param>
        /// <param name="level">Level {Trace, Debug, Info, Warn, Error}, nur Einträge ab dem eingestellten Protokoll-Level werden aufgenommen.</param>
        public void Add(string item, int level = Eas3Globals.PROT_INF)
        {
            if (level < Eas3Globals.ProtocolLevel) return;

            try
            {
                item = string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, LevelToString(level), item);

                if (mItems.Count() > 1000)
                {
                    mItems.TryDequeue(out string removedItem);
                    Console.WriteLine($"Removed: {removedItem}");
                }

                mItems.Enqueue(item);
                Console.WriteLine(item);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error while adding log entry: {ex.Message}.");
            }
        }

        /// <summary>
        /// Liefert den Inhalt des lokalen Protokolls.
        /// </summary>
        /// <param name="level">Optionale Angabe des zu liefernden Protokoll-Levels.</param>
        public IEnumerable<string> Get(int? level = null)
        {
            IEnumerable<string> toList = mItems.OrderByDescending(i => i).AsEnumerable();

            if (level.HasValue)
            {
                switch (level.Value)
                {
                    case Eas3Globals.PROT_TRC: toList = toList.Where(i => i.Contains(" TRA ")); break;
                    case Eas3Globals.PROT_DBG: toList = toList.Where(i => i.Contains(" DBG ")); break;
                    case Eas3Globals.PROT_INF: toList = toList.Where(i => i.Contains(" INF ")); break;
                    case Eas3Globals.PROT_WARN: toList = toList.Where(i => i.Contains(" WRN ")); break;
                    case Eas3Globals.PROT_ERR: toList = toList.Where(i => i.Contains(" ERR ")); break;
                }
            }

            return toList.Take(1000);        // Limitieren, z.B. für Anzeige in Dragon
        }

        /// <summary>
        /// Liefert den Inhalt des lokalen Protokolls, der Einträge als ProtocolListItems.
        /// </summary>
        /// <param name="level">Optionale Angabe des zu liefernden Protokoll-Levels.</param>
        public IEnumerable<ProtocolListItem> GetAsListItems(int? level = null)
        {
            return Get(level).Select(i => new ProtocolListItem { Item = i });
        }

        /// <summary>
        /// Versendet das Protokoll als Email mit Anhang an den Support.
        /// </summary>
        /// <param name="level">Optionale Angabe des zu liefernden Protokoll-Levels.</param>
        public async Task<bool> SendAsEmail(int? level = null)
        {
            try
            {
                List<string> protocol   = Get(level).ToList();

                // Mail erstellen
                var message = new EmailMessage
                {
                    Subject = "EAS3 Protocol data",
                    Body    = "Protocol is contained in enclosed text file."
                };

                // Email's Empfänger zuweisen
                message.To = new List<string> { "kunde@device-vendor.example" };

                // Anhang erstellen
                String fileNameWithExtension    = DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HH.mm.ss")+ "_protocol.txt";
                string file                     = Path.Combine(FileSystem.CacheDirectory, fileNameWithExtension);
                File.AppendAllLines(file, protocol);

                // Anhang der Email zuweisen
                message.Attachments.Add(new EmailAttachment(file));

                // Senden
                await Email.ComposeAsync(message);

                return true;
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                Add("Email sending not supported: " + fbsEx.Message + ".", Eas3Globals.PROT_INF);
            }
            catch (Exception ex)
            {
                Add("Error while sending protocol email: " + ex.Message + ".", Eas3Globals.PROT_INF);
            }

            return false;
        }
        #endregion

        protected string LevelToString(int level)
        {
            switch (level)
            {
                case Eas3Globals.PROT_TRC:  return "TRA";
                case Eas3Globals.PROT_DBG:  return "DBG";
                case Eas3Globals.PROT_INF:  return "INF";
                case Eas3Globals.PROT_WARN: return "WRN";
                case Eas3Globals.PROT_ERR:  return "ERR";
                default:                    return "UNK";
            }
        }

    }
}
