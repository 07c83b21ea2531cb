/*
 * Saves byte arrays to disk with an MD5 checksum appended and recovers from interrupted writes.
 * WriteFile writes data and checksum to a side file, copies it over the target, then deletes the
 * side file. ReadFile first restores a valid leftover side file over the main file; otherwise it
 * returns the main file's data only when its checksum matches.
 */
using System.IO;
using System.Security.Cryptography;

namespace Raltero.Utils
{
	public static class FileIOHelper
	{
		/// <summary>
		/// Appended to the target path to name the side file, and ReadFile looks for the same
		/// suffix to detect a leftover.
		/// </summary>
		private const string TemporarySuffix = "._temp_";
		/// <summary>
		/// An MD5 hash is 16 bytes, which is the size of the trailer after the data.
		/// </summary>
		private const int ChecksumBytes = 16;

		public static void WriteFile(string filePath, byte[] fileBytes)
		{
			string temporaryFileName = filePath + TemporarySuffix;
			WriteFileWithChecksum(temporaryFileName, fileBytes);

			// If the process stops before the delete, the side file survives, and the next
			// ReadFile restores from it.
			File.Copy(temporaryFileName, filePath, true);
			File.Delete(temporaryFileName);
		}

		public static byte[] ReadFile(string filePath)
		{
			string backupFile = filePath + TemporarySuffix;

			// Only if the main file exists do at attempt to read
			if (File.Exists(filePath))
			{
				byte[] backupFileData;
				byte[] mainFileData;

				// If the backup file exists, we are trying to recover from a write failure
				if (File.Exists(backupFile) && ReadFileWithChecksum(backupFile, out backupFileData))
				{
					File.Copy(backupFile, filePath, true);
					File.Delete(backupFile);
					return backupFileData;
				}

				if (ReadFileWithChecksum(filePath, out mainFileData))
				{
					return mainFileData;
				}
			}

			// Null when the main file is absent or no copy passes its checksum; a side file with
			// no main file present is not read.
			return null;
		}

		private static void WriteFileWithChecksum(string fileName, byte[] fileBytes)
		{
			byte[] checksumBytes = GetChecksumBytes(fileBytes);

			using (BinaryWriter bw = new BinaryWriter(File.Open(fileName, FileMode.Create)))
			{
				bw.Write(fileBytes);
				bw.Write(checksumBytes);
			}
		}

		private static bool ReadFileWithChecksum(string fileName, out byte[] fileBytes)
		{
			fileBytes = null;
			byte[] checksumBytesFromFile = new byte[ChecksumBytes];

			using (FileStream fs = File.Open(fileName, FileMode.Open))
			{
				using (BinaryReader br = new BinaryReader(fs))
				{
					// Everything except the last 16 bytes is data: a 100-byte file yields 84 data
					// bytes followed by the 16-byte checksum.
					fileBytes = new byte[fs.Length - ChecksumBytes];
					try
					{
						br.Read(fileBytes, 0, (int)fs.Length - ChecksumBytes);
						br.Read(checksumBytesFromFile, 0, ChecksumBytes);
					}
					catch (System.Exception e)
					{
						System.Console.Write(e);
						return false;
					}
				}
			}

			byte[] calculatedChecksumBytes = GetChecksumBytes(fileBytes);
			if (calculatedChecksumBytes.Length != checksumBytesFromFile.Length)
			{
				return false;
			}

			int checksumIterator;
			for (checksumIterator = 0; checksumIterator < calculatedChecksumBytes.Length; checksumIterator++)
			{
				if (!calculatedChecksumBytes[checksumIterator].Equals(checksumBytesFromFile[checksumIterator]))
				{
					return false;
				}
			}

			return true;
		}

		private static byte[] GetChecksumBytes(byte[] data)
		{
			MD5 checksumAlgorithm = MD5.Create();
			byte[] checksumBytes = checksumAlgorithm.ComputeHash(data);
			return checksumBytes;
		}
	}
}
