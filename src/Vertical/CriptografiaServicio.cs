/*
 * Encrypts strings symmetrically and checks device licenses per route against a company license
 * record. Encriptar and Desencriptar run AES-128 in CBC mode with a key built from the constant
 * Llave, producing and consuming Base64 text. Cifrar is a separate DES-CBC routine built on
 * BouncyCastle. The license checks decrypt the company's RECORD, split it on '$', and compare its
 * counter with the company's rows in T_ESFA_LICENSES. VerificaLicencia can also add a row and
 * write back a re-encrypted RECORD. The protected data helpers filter by the IdEmpresa field, so
 * each public check assigns it first.
 */
using System;
using System.Linq;
using System.Text;
using Cytenor.Esfa.Modelo.Entidades;
using System.Security.Cryptography;


namespace eSFAApi.Vertical
{
    public class CriptografiaServicio
    {
        /// <summary>
        /// Company filter read by ObtenerLicencias and ObtenerTotalLicencias; it is set at the
        /// start of each verification call and shared by every helper that call makes.
        /// </summary>
        protected string IdEmpresa;
         private const string Llave = "<ENCRYPTION_KEY>";

        public string Encriptar(string texto)
        {
            // Null or empty input is rejected with an ArgumentException instead of producing a
            // ciphertext made only of padding.
            if (String.IsNullOrEmpty(texto))
            {
                throw new ArgumentException("eSFALic: El texto no puede estar en blanco.");
            }
            else
            {
                return EncryptCbcStr(texto, Llave);
            }
        }

        public string Desencriptar(string textoEncriptado)
        {
            if (String.IsNullOrEmpty(textoEncriptado))
            {
                throw new ArgumentException("eSFALic: El texto no puede estar en blanco");
            }
            else
            {

                return DecryptCbcStr(textoEncriptado, Llave);
            }
        }

        private static RijndaelManaged GetRijndaelManaged(string secretKey)
        {
            // The key is fixed at 16 bytes: the UTF-8 bytes of secretKey are copied in, anything
            // past 16 is dropped, and a shorter key leaves trailing zero bytes. The same array
            // also serves as the IV, so the key string alone is enough to round-trip.
            var keyBytes = new byte[16];
            var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            Array.Copy(secretKeyBytes, keyBytes, Math.Min(keyBytes.Length, secretKeyBytes.Length));
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = keyBytes
            };
        }

        private static byte[] EncryptCbc(byte[] plainBytes, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateEncryptor()
                .TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }

        private static byte[] DecryptCbc(byte[] encryptedData, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateDecryptor()
                .TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        }

        private static string EncryptCbcStr(string plainText, string key)
        {
            // Text flows from UTF-8 through AES-CBC with PKCS7 padding to Base64. For example, a
            // 5-byte plaintext pads to one 16-byte block, which gives 24 Base64 characters.
            return Convert.ToBase64String(EncryptCbc(Encoding.UTF8.GetBytes(plainText), GetRijndaelManaged(key)));
        }

        private static string DecryptCbcStr(string encryptedText, string key)
        {
            // Non-Base64 input throws FormatException here. A wrong key or altered bytes typically
            // fails later in the padding check with a CryptographicException.
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(DecryptCbc(encryptedBytes, GetRijndaelManaged(key)));
        }

        public string Cifrar(string textoPlano)
        {
            Byte[] Ivector = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

            string Key = "<DES_KEY>";
            try
            {
                Org.BouncyCastle.Crypto.Engines.DesEngine engine = new Org.BouncyCastle.Crypto.Engines.DesEngine();

                // Only the first 8 characters of Key are used, and DES needs their UTF-8 encoding
                // to be exactly 8 bytes. Substring throws if Key is shorter than 8 characters.
                Byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(Key.Substring(0, 8));
                byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(textoPlano);

                // Crear instancia de CBC para cifrar
                Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher pbbc = new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(engine));
                pbbc.Init(true, new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(keyBytes), Ivector));

                // Vector para guardar el mensaje cifrado
                byte[] bytesConvertidos = new byte[pbbc.GetOutputSize(plainBytes.Length)];

                // Cifrando
                int longitud = pbbc.ProcessBytes(plainBytes, 0, plainBytes.Length, bytesConvertidos, 0);
                // DoFinal writes the padded last block after the longitud bytes that ProcessBytes
                // already emitted. The buffer sized by GetOutputSize is a whole number of 8-byte
                // blocks: 5 input bytes yield 8, and 8 yield 16 because a full padding block is
                // added.
                pbbc.DoFinal(bytesConvertidos, longitud);

                return Convert.ToBase64String(bytesConvertidos);

            }
            catch (Exception ex)
            {
                // Any failure, including a null textoPlano, is returned as the exception message
                // rather than thrown, so callers get back a plain string either way.
                return ex.Message;
            }

        }

        public bool VerificarLicenciaSincronizacion(T_ESFA_LICENSES licencia, string idEmpresa, string routeId)
        {
            IdEmpresa = idEmpresa;
            try
            {
                // RECORD decrypts to '$'-separated fields: index 0 is compared with the company
                // id, index 2 is read as the route limit and index 3 as the count of license rows.
                // A missing company gives an empty string, which Desencriptar rejects. A record
                // with fewer than four fields, or with non-numeric values, also throws. All of
                // these end in the catch below.
                string[] client_license = Desencriptar(ObtenerTotalLicencias()).Split('$');
                int maxRoutesAllowed = Convert.ToInt32(client_license[2]);
                int totalSyncronizationsDone = Convert.ToInt32(client_license[3]);

                //Validar Id Compañia
                if (!licencia.SYSTEM_COMPANY_ID.Equals(client_license[0]))
                {
                    throw new Exception("El ID de la empresa es diferente al resguardado en Licencias.");
                }

                //Verificar que las licencias coincidan
                var allTablelicenses = ObtenerLicencias();
                // The stored count must equal the actual number of rows for the company, so rows
                // added or removed outside VerificaLicencia make this check fail.
                if (allTablelicenses.Length != totalSyncronizationsDone)
                {
                    throw new Exception("Servidor de Licencias corrupto. ");
                }

                //Validar que la licencia y ruta se encuentren en la tabla licences
                if (allTablelicenses.Any(x => x.ROUTE_ID.Equals(routeId) && x.LICENSE.Equals(licencia.LICENSE)))
                {

                    return true;
                }
                // Only an existing row with both this route and this license passes; unlike
                // VerificaLicencia, this method never inserts a row.
                throw new Exception("No existe una licencia para este dispositivo.");
            }
            catch (Exception ex)
            {
                // The exception is rethrown as a plain Exception carrying only the message, so
                // callers lose the original exception type and stack.
                throw new Exception(ex.Message);
            }
        }

        public bool VerificaLicencia(string licencia, string idEmpresa, string routeId)
        {
            IdEmpresa = idEmpresa;
            try
            {
                string[] client_license = Desencriptar(ObtenerTotalLicencias()).Split('$');

                T_ESFA_LICENSES[] allTablelicenses = ObtenerLicencias();

                int maxRoutesAllowed = Convert.ToInt32(client_license[2]);
                int totalSyncronizationsDone = Convert.ToInt32(client_license[3]);

                if (allTablelicenses.Length != totalSyncronizationsDone)
                {
                    throw new Exception("Servidor de Licencias corrupto. ");
                }

                // The checks run from most to least specific. An exact license and route pair is
                // accepted. A license already bound to another route, or a route already bound to
                // another license, is rejected. Then the limit is tested. Only a new license on a
                // new route reaches the insert.
                if (allTablelicenses.Any(x => x.ROUTE_ID.Equals(routeId) && x.LICENSE.Equals(licencia)))
                {
                    return true;
                }

                if (allTablelicenses.Any(x => x.LICENSE.Equals(licencia)))
                {
                    throw new Exception("Este dispositivo no coincide con la licencia asignada a la ruta");
                }


                if (allTablelicenses.Any(x => x.ROUTE_ID.Equals(routeId)))
                {
                    throw new Exception("La ruta no coincide con la licencia asignada al dispositivo");
                }

                // For example, with a limit of 5 and a counter of 5 this throws. With a counter of
                // 4, the new row is added and the counter becomes 5.
                if (maxRoutesAllowed <= totalSyncronizationsDone)
                {
                    throw new Exception("Se ha excedio la cantidad de licencias permitidas.");
                }

                //Inserta Nuevo Registro de Licencia.
                InsertarLicencia(licencia, idEmpresa, routeId);

                // The count is written with the invariant culture and rejoined with '$', so the
                // other fields are stored back unchanged.
                client_license[3] = (totalSyncronizationsDone + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

                string license_string = String.Join("$", client_license);

                // The insert and the record update use separate contexts and separate saves. If
                // the update fails after the insert, the row count exceeds the counter, and later
                // calls fail the consistency check.
                ActualizarLicencia(Encriptar(license_string), idEmpresa);

                return true;
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }


        protected T_ESFA_LICENSES[] ObtenerLicencias()
        {
            using (var entities = new eSFAEntities())
            {
                // ToArray runs the query before the context is disposed, so the returned array is
                // fully materialized.
                return entities.T_ESFA_LICENSES.Where(x => x.SYSTEM_COMPANY_ID.Equals(IdEmpresa)).ToArray();
            }
        }
        protected string ObtenerTotalLicencias()
        {
            using (var entities = new eSFAEntities())
            {
                T_SYSTEM_COMPANY empresa = entities.T_SYSTEM_COMPANY.FirstOrDefault(x => x.SYSTEM_COMPANY_ID.Equals(IdEmpresa));

                // Returns an empty string when no company matches, which makes Desencriptar throw
                // in the callers.
                return empresa != null ? empresa.RECORD : string.Empty;
            }

        }

        protected bool InsertarLicencia(string licenciaEncriptada, string companiaId, string rutaId)
        {

            using (var entities = new eSFAEntities())
            {

                // Stores the licencia argument exactly as passed in, one row per company and
                // route. The method returns true whenever SaveChanges does not throw.
                entities.T_ESFA_LICENSES.Add(new T_ESFA_LICENSES()
                {
                    LICENSE = licenciaEncriptada,
                    SYSTEM_COMPANY_ID = companiaId,
                    ROUTE_ID = rutaId
                });

                entities.SaveChanges();
            }

            return true;
        }

        protected bool ActualizarLicencia(string licenciaEncriptada, string companiaId)
        {
            using (var entities = new eSFAEntities())
            {
                T_SYSTEM_COMPANY empresa = entities.T_SYSTEM_COMPANY.FirstOrDefault(x => x.SYSTEM_COMPANY_ID.Equals(companiaId));
                // Returns false without saving when the company does not exist; otherwise RECORD
                // is replaced with the new encrypted text.
                if (empresa == null)
                {
                    return false;
                }

                empresa.RECORD = licenciaEncriptada;
                entities.SaveChanges();
            }

            return true;
        }
    }
}
