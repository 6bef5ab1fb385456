// Stand-in for Unity: SystemInfo. deviceUniqueIdentifier is a hash of the machine and the data folder, so it stays the
// same for one data folder and differs between data folders (as between devices).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.persistentDataPath));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
