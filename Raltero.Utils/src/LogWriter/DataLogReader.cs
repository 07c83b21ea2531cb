/*
 * Loads a checksummed file through FileIOHelper and hands it out in delimiter-terminated chunks,
 * keeping a cursor across calls. A missing or corrupt file leaves the data null, and IsValid
 * reports that case, in which the read methods return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Raltero.Utils.LogWriter
{
	[Serializable]
	public class DataLogReader
	{
		private byte dataDelimiter;
		private byte[] fileData;
		private int currentReadIndex;

		public DataLogReader(string filePath, byte? delimiter = null)
		{
			Validation.CheckString(filePath, "filePath");
			currentReadIndex = 0;
			fileData = FileIOHelper.ReadFile(filePath);
			if (delimiter == null)
			{
				// Without a delimiter, the zero byte ends each chunk.
				dataDelimiter = (byte)0;
			}
			else
			{
				dataDelimiter = (byte)delimiter;
			}
		}

		public byte[] ReadData()
		{
			if(IsValid())
			{
				List<byte> currentDataPacket = new List<byte>();
				int currentByte = currentReadIndex < fileData.Length ? fileData[currentReadIndex] : -1;

				//if -1 there was no more
				while(currentByte != -1)
				{
					byte data = fileData[currentReadIndex++];

					currentDataPacket.Add(data);
					// The delimiter is kept as the chunk's last byte: bytes 5, 0, 7 with delimiter
					// 0 give [5, 0] and then [7]; a call at the end of the data returns an empty
					// array.
					if(data == dataDelimiter)
					{
						break;
					}
					currentByte = currentReadIndex < fileData.Length ? fileData[currentReadIndex] : -1;
				}
				return currentDataPacket.ToArray();
			}

			return null;
		}

		public string Read()
		{
			if(IsValid())
			{
				return Encoding.UTF8.GetString(ReadData());
			}

			return null;
		}

		public bool HasMoreData()
		{
			return IsValid() && currentReadIndex < fileData.Length;
		}
		public bool IsValid()
		{
			return fileData != null;
		}
	}
}
