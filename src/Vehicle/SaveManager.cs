using PreviewLabs;

namespace JALVIVIK.Vehicle {
	/// <summary>
	/// Wraps the shared preference store so reads and writes can be switched off separately.
	/// </summary>
	public class SaveManager {
	
		public bool disableLoad;
		public bool disableSave;

		/// <summary>
		/// Constructor
		/// </summary>
		public SaveManager() {
			// Encryption is a setting on the shared static store, so each new SaveManager turns it
			// on again.
			PlayerPrefs.EnableEncryption(true);
		}

		/// <summary>
		/// Save Data from one file to Another
		/// </summary>
		public virtual void Backup(string extension, int from) {
			// Backup data from one to another
			PlayerPrefs.Backup(extension, from);
		}
		/// <summary>
		/// Sets the int.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public virtual void SetInt(string key, int value) {
			// disableSave gates only the setters and Save. DeleteKey, DeleteAll,
			// DeleteAllWithPrefix and Backup still run.
			if(disableSave == false) {
				// Set int to PlayerPrefs
				PlayerPrefs.SetInt(key, value);
			}
		}
		
		/// <summary>
		/// Sets the float.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public virtual void SetFloat(string key, float value) {
			if(disableSave == false) {
				// Set float to PlayerPrefs
				PlayerPrefs.SetFloat(key, value);
			}
		}
		
		/// <summary>
		/// Sets the string.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public virtual void SetString(string key, string value) {
			if(disableSave == false) {
				// Set string to PlayerPrefs
				PlayerPrefs.SetString(key, value);
			}
		}
		
		/// <summary>
		/// Sets the byte array.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='value'>
		/// Value.
		/// </param>
		public virtual void SetByteArray(string key, byte[] value) {
			if(disableSave == false) {
				// Check If Value Is Null or Not
				if(value == null) {
					// A null array is stored as an empty one. VFactory.Load treats a zero-length
					// array the same as a missing key.
					value = new byte[0];
				}
				
				// Set ByteArray to PlayerPrefs
				PlayerPrefs.SetByteArray(key, value);
			}
		}
		
		/// <summary>
		/// Gets the int.
		/// </summary>
		/// <returns>
		/// The int.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defValue'>
		/// Def value.
		/// </param>
		public virtual int GetInt(string key, int defValue = 0) {
			// With disableLoad set, getters return the caller's default and ignore stored values
			// without removing them.
			if(disableLoad == true) {
				return(defValue);
			} else {
				// Return Default Value After Getting From PlayerPrefs
				return(PlayerPrefs.GetInt(key, defValue));
			}
		}
		
		/// <summary>
		/// Gets the float.
		/// </summary>
		/// <returns>
		/// The float.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defValue'>
		/// Def value.
		/// </param>
		public virtual float GetFloat(string key, float defValue = 0.0f) {
			if(disableLoad == true) {
				return(defValue);
			} else {
				// Return Default Value After Getting From PlayerPrefs
				return(PlayerPrefs.GetFloat(key, defValue));
			}
		}
		
		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>
		/// The string.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defValue'>
		/// Def value.
		/// </param>
		public virtual string GetString(string key, string defValue = "") {
			if(disableLoad == true) {
				return(defValue);
			} else {
				// Return Default Value After Getting From PlayerPrefs
				return(PlayerPrefs.GetString(key, defValue));
			}
		}
		
		/// <summary>
		/// Gets the byte array.
		/// </summary>
		/// <returns>
		/// The byte array.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		/// <param name='defValue'>
		/// Def value.
		/// </param>
		public virtual byte[] GetByteArray(string key, byte[] defValue = null) {
			if(disableLoad == true) {
				return(defValue);
			} else {
				// Return Default Value After Getting From PlayerPrefs
				return(PlayerPrefs.GetByteArray(key, defValue));
			}
		}
		
		/// <summary>
		/// Determines whether this instance has key the specified key.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='key'>
		/// If set to <c>true</c> key.
		/// </param>
		public virtual bool HasKey(string key) {
			// Check If Specified Key Is Present Or Not
			return(PlayerPrefs.HasKey(key));
		}
		
		/// <summary>
		/// Gets the type of the key.
		/// </summary>
		/// <returns>
		/// The type of the key.
		/// </returns>
		/// <param name='key'>
		/// Key.
		/// </param>
		public virtual BinaryTypes GetTypeOfKey(string key) {
			// Get Type Of Given Key
			return(PlayerPrefs.GetTypeOfKey(key));
		}
		
		/// <summary>
		/// Save this instance.
		/// </summary>
		public virtual void Save() {
			// Setters change the store in memory; Flush writes it to its file.
			if(disableSave == false) {
				// Flush data and Save to Physical File
				PlayerPrefs.Flush();
			}
		}
		
		/// <summary>
		/// Deletes the key.
		/// </summary>
		/// <param name='key'>
		/// Key.
		/// </param>
		public virtual void DeleteKey(string key) {
			// Delete Key with given name
			PlayerPrefs.DeleteKey(key);
		}
		
		/// <summary>
		/// Deletes all keys.
		/// </summary>
		public virtual void DeleteAll() {
			// Delete All Keys
			PlayerPrefs.DeleteAll();
			// Unlike DeleteKey, this writes the cleared store out at once, even when disableSave
			// is set.
			PlayerPrefs.Flush();
		}
		
		/// <summary>
		/// Deletes all with prefix.
		/// </summary>
		/// <param name='prefix'>
		/// Prefix.
		/// </param>
		public void DeleteAllWithPrefix(string prefix) {
			PlayerPrefs.DeleteAllWithPrefix(prefix);
		}
	}
}
