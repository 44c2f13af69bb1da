using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using System;

/// <summary>
/// Static wrapper over PlayerPrefs that records each key's type and raises change signals. Secured
/// values are stored as AES-encrypted base64 strings.
/// </summary>
public class PrefsManager
{
	static private string _publicKey = System.String.Empty;
	static private string _privateKey = "<PRIVATE_KEY>";

	static private Dictionary<string, Action<string>> _valueChangedSignals = new Dictionary<string, Action<string>>();
	static private Dictionary<string, PrefPrimitive> _keysLookup = new Dictionary<string, PrefPrimitive>();

	public static Dictionary<string, PrefPrimitive> KeysLookup => _keysLookup;

	/// <summary>
	/// Clears the stored public key as well, so earlier secured values can no longer be decrypted
	/// and read back as their defaults.
	/// </summary>
	public static void ResetAll()
	{
		PlayerPrefs.DeleteAll();
	}

	/// <summary>
	/// The per-install key is made once and kept in prefs, so it is reused across sessions.
	/// </summary>
	private static void CheckPublicKey()
	{
		if( PlayerPrefs.HasKey( "PublicKey" ) )
		{
			_publicKey = GetStringInternal( "PublicKey" );
		}
		else
		{
			const string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			const int numCharacters = 32;
			var input = new System.Text.StringBuilder();

			byte[] randomBytes = new byte[ numCharacters ];
			using( var rng = new RNGCryptoServiceProvider() )
			{
				rng.GetBytes( randomBytes );
			}

			for( int i = 0; i < numCharacters; ++i )
			{
				// The modulo of a byte by 62 slightly favours the first characters.
				input.Append( characters[ randomBytes[ i ] % characters.Length ] );
			}

			_publicKey = input.ToString();
			SetStringInternal( "PublicKey", _publicKey );
		}
	}

    /// <summary>
    /// Several callbacks can be added per key; they run in the order added.
    /// </summary>
    public static void AddChangedSignal( string key, Action<string> callback )
    {
        if( !_valueChangedSignals.ContainsKey( key ) )
        {
            _valueChangedSignals.Add( key, null );
        }
        _valueChangedSignals[ key ] += callback;
    }

	public static Action<string, PrefPrimitive> sigPrefValueChanged;
	
	private static void OnPrefValueChanged( string key, PrefPrimitive primitive )
    {
        if( _valueChangedSignals.ContainsKey( key ) )
        {
            Action<string> callback = _valueChangedSignals[ key ];
            if( callback != null )
            {
                callback( key );
            }
        }

		// Copied to a local first so the global listener is not cleared between the check and the
		// call.
		var action = sigPrefValueChanged;
		if( action != null )
		{
			action( key, primitive );
		}
    }

	public static bool HasKey( string key )
	{
		return PlayerPrefs.HasKey( key );
	}

	public static void DeleteKey( string key )
	{
		PlayerPrefs.DeleteKey( key );
	}

	/// Add a key to our lookup for the primitive type. This helps us debug any issues caused by saving and retrieving
	/// with different types - which would cause an exception in Unity prefs
	private static void UpdateKeyLookup( string key, PrefPrimitive primitive )
	{
		if( !_keysLookup.ContainsKey( key )  )
		{
			_keysLookup[ key ] = primitive;
		}
		else if( _keysLookup[ key ] != primitive )
		{
			Debug.LogErrorFormat( "PrefsManager: The key {0} is being used for more than one primitive type ({1} and {2})!", key, _keysLookup[ key ], primitive );
		}
	}

	public static void SetFloat( string key, float value )
	{
		UpdateKeyLookup( key, PrefPrimitive.Float );
		// check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
		// Read before writing so the old value can be compared with the new one.
		float existingValue = GetFloat( key );

		PlayerPrefs.SetFloat( key, value );

		// as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
		if( !hasKey || existingValue != value )
		{
			OnPrefValueChanged( key, PrefPrimitive.Float );
		}
	}

	public static float GetFloat( string key, float defaultValue = 0.0f )
	{
		UpdateKeyLookup( key, PrefPrimitive.Float );
		return PlayerPrefs.GetFloat( key, defaultValue );
	}

	private static string EncryptValue( string key, float value )
	{
		CheckPublicKey();
		// Every secured type is stored as a double, so ints and bools pass through the float path.
		byte[] valueBytes = System.BitConverter.GetBytes( (double)value );
		// The key name is part of the encryption key, so a value copied under another key fails to
		// decrypt.
		byte[] encryptedBytes = SimpleAES.Encrypt( valueBytes, _publicKey + _privateKey + key );
		return System.Convert.ToBase64String( encryptedBytes );
	}

    public static void SetSecuredFloat( string key, float value )
    {
        UpdateKeyLookup( key, PrefPrimitive.SecuredFloat );

        // check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
        float existingValue = GetSecuredFloat( key );

        // tmp is encrypted, key is original key
        string tmp = EncryptValue( key, value );
        SetStringInternal( key, tmp );
    
        // as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
        if( !hasKey || existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.SecuredFloat );
        }
    }
    
	public static float GetSecuredFloat( string key, float defaultValue = 0.0f )
	{
		UpdateKeyLookup( key, PrefPrimitive.SecuredFloat );
		return GetSecuredFloatInternal( key, defaultValue );
	}

	public static float GetSecuredFloatInternal( string key, float defaultValue )
    {
    	CheckPublicKey();

        if( !PlayerPrefs.HasKey( key ) )
        {    
            return defaultValue;
        }

        // tmp is encrypted, key is the original key
        string tmp = GetStringInternal( key );

        // A value that is not base64 throws here, outside the catch below.
        byte[] encryptedBytes = System.Convert.FromBase64String( tmp );

        // attempt to decrypt
        float returnVal = defaultValue;

        try
        {
            byte[] decryptedBytes = SimpleAES.Decrypt( encryptedBytes, _publicKey + _privateKey + key );
            returnVal = (float)System.BitConverter.ToDouble( decryptedBytes, 0 );
        }
        catch( CryptographicException )
        {
            Debug.LogWarning( "Error decrypting pref " + key + " - reverting to default value" );
            // An entry that fails to decrypt is removed, so later reads return the default without
            // a warning.
            PlayerPrefs.DeleteKey( key );
        }
        
        return returnVal;
    }

    public static void SetBool( string key, bool value )
    {
		UpdateKeyLookup( key, PrefPrimitive.Bool );
        // check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
        bool existingValue = GetBool( key );

        PlayerPrefs.SetInt( key, value ? 1 : 0 );

        // as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
        if( !hasKey || existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.Bool );
        }
    }
    
	public static bool GetBool( string key, bool defaultValue = false )
	{
		UpdateKeyLookup( key, PrefPrimitive.Bool );
		int result = PlayerPrefs.GetInt( key, defaultValue ? 1 : 0 );
        return result != 0;
    }

    public static void SetInt( string key, int value )
    {
		UpdateKeyLookup( key, PrefPrimitive.Int );
        // check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
        int existingValue = GetInt( key );

        PlayerPrefs.SetInt( key, value );
        
        // as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
        if( !hasKey || existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.Int );
        }
    }

	public static int GetInt( string key, int defaultValue = 0 )
	{
		UpdateKeyLookup( key, PrefPrimitive.Int );
        return PlayerPrefs.GetInt( key, defaultValue );
	}
    
    public static void SetSecuredInt( string key, int value )
    {
		UpdateKeyLookup( key, PrefPrimitive.SecuredInt );

        // check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
        int existingValue = GetSecuredInt( key );

		string tmp = EncryptValue( key, value );
		SetStringInternal( key, tmp );
        
        // as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
        if( !hasKey || existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.SecuredInt );
        }
   }
    
	public static int GetSecuredInt( string key, int defaultValue = 0 )
	{
		UpdateKeyLookup( key, PrefPrimitive.SecuredInt );
		// Rounds through float, so ints above 2^24 may lose precision; e.g. 16777217 reads back as
		// 16777216.
		return (int)GetSecuredFloatInternal( key, (float)defaultValue );
	}
    
    public static void SetSecuredBool( string key, bool value )
    {
		UpdateKeyLookup( key, PrefPrimitive.SecuredBool );

        // check against existing value to avoid signalling an identical value
		bool hasKey = PlayerPrefs.HasKey( key );
        bool existingValue = GetSecuredBool( key );

		string tmp = EncryptValue( key, value ? 1 : 0 );
        SetStringInternal( key, tmp );
        
        // as hasKey returns false if there is an established value of 0, only consider a single signal if the values differ
        if( !hasKey || existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.SecuredBool );
        }
    }
    
	public static bool GetSecuredBool( string key, bool defaultValue = false )
	{
		UpdateKeyLookup( key, PrefPrimitive.SecuredBool );
		// Any decrypted value other than exactly 1 reads as false.
		return GetSecuredFloatInternal( key, defaultValue ? 1 : 0 ) == 1 ? true : false;
   }
    
    public static void SetString( string key, string value )
    {
		UpdateKeyLookup( key, PrefPrimitive.String );

        // check against existing value to avoid signalling an identical value
        string existingValue = GetStringInternal( key );

		SetStringInternal( key, value );
        
        // Unlike the other setters, a first write of "" to a new key raises no signal, since the
        // missing key already reads as "".
        if( existingValue != value )
        {
            OnPrefValueChanged( key, PrefPrimitive.String );
        }
    }

	public static void SetStringInternal( string key, string value )
	{
		PlayerPrefs.SetString( key, value );
	}
    
	public static string GetString( string key, string defaultValue = "" )
	{
		UpdateKeyLookup( key, PrefPrimitive.String );
		return GetStringInternal( key, defaultValue );
   }


	private static string GetStringInternal( string key, string defaultValue = "" )
	{
		return PlayerPrefs.GetString( key, defaultValue );
   }
}
