using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

// The game's files on the device: the save and the settings as XML in Application.persistentDataPath, and raw files
// anywhere. A file is written whole to a temporary file first and then moved over the old one, so that a write cut
// short never leaves half a file.
public static class StorageManager
{
	// a file could not be read or written
	public class StorageManagerException : Exception
	{
		public StorageManagerException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public static string PersistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static string TemporaryCachePath
	{
		get { return Application.temporaryCachePath; }
	}

	// reads a file of the persistent data folder
	public static object ReadXml(string fileName, Type type)
	{
		return ReadXmlFromLocation(Path.Combine(PersistentDataPath, fileName), type);
	}

	public static object ReadXmlFromLocation(string path, Type type)
	{
		byte[] data = ReadFromLocation(path);
		using (var stream = new MemoryStream(data))
		{
			return new XmlSerializer(type).Deserialize(stream);
		}
	}

	// writes a file of the persistent data folder
	public static void WriteXml(string fileName, object value)
	{
		byte[] data;
		using (var stream = new MemoryStream())
		{
			new XmlSerializer(value.GetType()).Serialize(stream, value);
			data = stream.ToArray();
		}
		WriteToLocation(Path.Combine(PersistentDataPath, fileName), TemporaryCachePath, data);
	}

	public static byte[] ReadFromLocation(string path)
	{
		try
		{
			return File.ReadAllBytes(path);
		}
		catch (Exception e)
		{
			throw new StorageManagerException("cannot read " + path, e);
		}
	}

	// writes the data to path, through a temporary file in temporaryFolder
	public static void WriteToLocation(string path, string temporaryFolder, byte[] data)
	{
		try
		{
			Directory.CreateDirectory(temporaryFolder);
			string temporary = Path.Combine(temporaryFolder, Path.GetFileName(path) + ".tmp");
			File.WriteAllBytes(temporary, data);
			string folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
				Directory.CreateDirectory(folder);
			File.Move(temporary, path, true);
		}
		catch (Exception e)
		{
			throw new StorageManagerException("cannot write " + path, e);
		}
	}
}
