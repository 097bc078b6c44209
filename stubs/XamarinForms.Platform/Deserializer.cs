// Stands in for the phone platform (Android) of Xamarin.Forms, headless: the store of Application.Properties,
// kept as Android keeps it, a data-contract serialized dictionary in the file "PropertyStore.forms" of the
// application's isolated storage.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace XamarinForms.Platform
{
    internal class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var store = Device.PlatformServices.GetUserStoreForApplication();
            if (!await store.GetFileExistsAsync(PropertyStoreFile))
                return null;

            using (var stream = await store.OpenFileAsync(PropertyStoreFile, FileMode.Open, FileAccess.Read))
            using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
            {
                if (stream.Length == 0)
                    return null;

                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                return (IDictionary<string, object>)serializer.ReadObject(reader);
            }
        }

        public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            properties = new Dictionary<string, object>(properties);

            var store = Device.PlatformServices.GetUserStoreForApplication();
            using (var stream = await store.OpenFileAsync(PropertyStoreFile, FileMode.Create, FileAccess.ReadWrite))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                serializer.WriteObject(writer, properties);
                writer.Flush();
            }
        }
    }
}
