/*
 * Holds one shared settings object (session id, user name, password, remember-me flag, active
 * library type) and persists it as JSON in the user's roaming application data folder. Instance
 * loads it lazily through Load, which caches the result, and Save writes the cached object back.
 * The password stays plain in memory and is encrypted only on disk with Windows DPAPI for the
 * current user, so only that Windows account can read it back.
 */
using GalroLio.Client.Models;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;

namespace GalroLio.Controls.Services;

public sealed class GalroLioClientSettings
{
	private static GalroLioClientSettings? _instance;

	public string? SID { get; set; }

	public string? Username { get; set; }

	public string? Password { get; set; }

	public bool RemeberMe { get; set; }

	public ModelLibraryType ActiveLibraryType { get; set; }

	public static GalroLioClientSettings Instance => _instance ?? Load();

	internal static string FileLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", "GalroLioClientSettings.json");

	public static GalroLioClientSettings Load()
	{
		if (File.Exists(FileLocation))
		{
			try
			{
				string jsonInput = File.ReadAllText(FileLocation);
				_instance = JsonSerializer.Deserialize<GalroLioClientSettings>(jsonInput);
				if (_instance is not null)
				{
					_instance.Password = UnprotectPassword(_instance.Password);
				}
			}
			catch (Exception err)
			{
				MessageBox.Show(err.ToString());
			}
		}
		// A missing file, a null parse result or a caught error all end here, and a default object
		// is created only when nothing is cached yet.
		return _instance ??= new GalroLioClientSettings();
	}

	public static void Save()
	{
		string directoryPath = Path.GetDirectoryName(FileLocation)!;
		if (!Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}

		GalroLioClientSettings settings = Instance;
		// Serialized through a copy so the encrypted password never replaces the plain one held by
		// Instance.
		var stored = new GalroLioClientSettings
		{
			SID = settings.SID,
			Username = settings.Username,
			Password = ProtectPassword(settings.Password),
			RemeberMe = settings.RemeberMe,
			ActiveLibraryType = settings.ActiveLibraryType
		};

		string output = JsonSerializer.Serialize(stored);
		File.WriteAllText(FileLocation, output);
	}

	private static string? ProtectPassword(string? password)
	{
		if (password is null) return null;
		byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
		return Convert.ToBase64String(data);
	}

	private static string? UnprotectPassword(string? stored)
	{
		// Null and empty pass through, and text that is not Base64 or fails to decrypt is returned
		// unchanged instead of throwing.
		if (string.IsNullOrEmpty(stored)) return stored;
		try
		{
			byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(data);
		}
		catch (FormatException)
		{
			return stored;
		}
		catch (CryptographicException)
		{
			return stored;
		}
	}
}
