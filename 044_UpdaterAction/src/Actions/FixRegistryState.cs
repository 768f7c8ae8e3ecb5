/*
 * The constructor opens, or creates, an HKLM key whose path comes from regPath. Execute acts only
 * when the value named by keyB is absent and the value named by delayedSave decrypts to
 * DateTime.MinValue. In that case it overwrites the delayedSave value and stores the current UTC
 * time, encrypted, under the keyB name. Both values use Rijndael with a key and IV derived by
 * PBKDF2, using the value's own name as the password and the assembly public key as the salt.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using UpdaterInterfaces;

namespace UpdaterAction.Actions
{
	public class FixRegistryState: Com.EltaNex.Updater.UpdateAction
	{
		readonly RegistryKey tbK;
		/// <summary>
		/// ASCII bytes that serve as both the registry value name and the PBKDF2 password for the
		/// delayed-save value.
		/// </summary>
		readonly byte[] delayedSave = { (byte)'d'
		};
		/// <summary>
		/// ASCII bytes that serve as both the registry value name and the PBKDF2 password for the
		/// stored installation time.
		/// </summary>
		readonly byte[] keyB = {  (byte)'t',
									(byte)'b',
									(byte)'_',
									(byte)'c',
									(byte)'o',
									(byte)'n',
									(byte)'f',
									(byte)'i',
									(byte)'g',
		};

		readonly byte[] regPath = {
										   (byte)'S',
										   (byte)'O',
										   (byte)'F',
										   (byte)'T',
										   (byte)'W',
										   (byte)'A',
										   (byte)'R',
										   (byte)'E',
										   (byte)'\\',
										   (byte)'S',
										   (byte)'E',

									   };

		public FixRegistryState() {
			// Opens the key writable, so SetValue works; an access failure here surfaces while the
			// action is being constructed.
			this.tbK = Registry.LocalMachine.OpenSubKey(Encoding.ASCII.GetString(regPath), true);
			if (tbK == null)
				tbK = Registry.LocalMachine.CreateSubKey(Encoding.ASCII.GetString(regPath));
		}

		bool RegistryConfigExists {
			get {
				// True whenever the value exists, whatever its content.
				return (tbK.GetValue(Encoding.ASCII.GetString(keyB)) != null);
			}
		}

		bool DelayedSaved {
			
			get {
				bool running = false;
				try {
					// Decryption works by writing the ciphertext through a write-mode CryptoStream
					// into the MemoryStream; Close flushes the final block and strips padding.
					using (MemoryStream stream = new MemoryStream()) {
						
						Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Encoding.ASCII.GetString(delayedSave), Assembly.GetExecutingAssembly().GetName().GetPublicKey());

						RijndaelManaged dec = new RijndaelManaged();
						// Both the key and the IV are BlockSize/8 = 16 bytes; two consecutive
						// GetBytes calls make the IV the next 16 derived bytes, not a copy of the
						// key.
						ICryptoTransform decryptorTransform = dec.CreateDecryptor(pdb.GetBytes(dec.BlockSize / 8), pdb.GetBytes(dec.BlockSize / 8));

						CryptoStream csDecrypt = new CryptoStream(stream, decryptorTransform, CryptoStreamMode.Write);
						object regValue = tbK.GetValue(Encoding.ASCII.GetString(delayedSave));
						if (regValue != null) {
							byte[] decrypt = (byte[])regValue;

							csDecrypt.Write(decrypt, 0, decrypt.Length);
							csDecrypt.Close();

							// The first 8 plaintext bytes are read as Int64 ticks; only 0 ticks
							// equals DateTime.MinValue and yields true.
							DateTime installationTime = new DateTime(BitConverter.ToInt64(stream.ToArray(), 0));

							// si es minimo es que el valor ha sido modificado
							running = (installationTime == DateTime.MinValue);
						}
					}
				}catch ( Exception ) {
					// si ha excepcionado es muy probable que no sea nuestro valor cargado (criptado)
					running = false;
				}
				// A missing value gives false, and so does a value that is not a byte array, has
				// bad padding or has fewer than 8 bytes, because those throw.
				return running;
			}
		}

		/// <summary>
		/// The order matters: the delayed-save value is overwritten first. Once
		/// SaveInstallationTime has written the keyB value, later runs skip everything.
		/// </summary>
		public override void Execute(UpdateContext context) {
			if ( !RegistryConfigExists ) {
				if ( DelayedSaved ) {
					DeleteDelayedSave();
					SaveInstallationTime();
				}
			}
		}

		/// <summary>
		/// Encrypts the 8-byte UTC tick count into one padded 16-byte block and stores it as a
		/// binary value under the keyB name. A reader must derive the key from that same name and
		/// salt.
		/// </summary>
		public void SaveInstallationTime() {		
			using (System.IO.MemoryStream ms = new MemoryStream()) {
				Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Encoding.ASCII.GetString(this.keyB), Assembly.GetExecutingAssembly().GetName().GetPublicKey());

				RijndaelManaged enc = new RijndaelManaged();
				ICryptoTransform encryptorTransform = enc.CreateEncryptor(pdb.GetBytes(enc.BlockSize / 8), pdb.GetBytes(enc.BlockSize / 8));

				CryptoStream csEncrypt = new CryptoStream(ms, encryptorTransform, CryptoStreamMode.Write);

				csEncrypt.Write(BitConverter.GetBytes(DateTime.Now.ToUniversalTime().Ticks), 0, 8);
				csEncrypt.Close();
				
				
				this.tbK.SetValue(Encoding.ASCII.GetString(this.keyB), ms.ToArray());
			}
		}

		
		/// <summary>
		/// The value is not removed; it is overwritten with 8 fixed bytes. Because 8 is not a whole
		/// 16-byte block, DelayedSaved fails to decrypt it and returns false afterwards. A write
		/// failure is ignored.
		/// </summary>
		private void DeleteDelayedSave() {
			try {
				string name = Encoding.ASCII.GetString(this.delayedSave);
				this.tbK.SetValue(name, new byte[] { 
												   (byte)0x00, 
												   (byte)0x01, 
												   (byte)0x02, 
												   (byte)0x03, 
												   (byte)0x04, 
												   (byte)0x05,
												   (byte)0x06, 
												   (byte)0x07 
												   });
			} catch (System.Exception) {
			}

		}
	}
}
