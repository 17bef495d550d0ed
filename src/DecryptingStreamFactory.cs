using System;
using System.IO;

internal static class DecryptingStreamFactory
{
	private static readonly RsaKey publicExponent = RsaKey.cmm(65537uL);

	private static readonly SecureRandomSource random = new SecureRandomSource();

	public static Stream WrapWithDecryptor(Stream @as, byte[] by, string @do)
	{
		byte[] @if = Convert.FromBase64String(@do);
		byte[] @in = new byte[by.Length + @if.Length];
		Buffer.BlockCopy(by, 0, @in, 0, by.Length);
		Buffer.BlockCopy(@if, 0, @in, by.Length, @if.Length);
		CipherEngine ip;
		RsaKey @is = new RsaKey(1, @in);
		RsaCipher on = new RsaCipher(false, @is, publicExponent);
		ip = new CipherEngine(new TransformSwitch(false, on, false));
		Thresholds @add = new Thresholds();
		@add.SetMaxValue(ip.GetInputSize());
		Thresholds @or = @add;
		return new DecryptingStream(new CipherStream(@as, ip), @or, random, false);
	}
}
