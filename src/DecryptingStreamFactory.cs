/*
 * Wraps a stream so that it is read through an RSA transform. The modulus is the given leading
 * bytes followed by the base64 tail, and the public exponent is 65537. The cipher stream is then
 * wrapped in DecryptingStream, whose threshold maximum is the engine's input block size.
 */
using System;
using System.IO;

internal static class DecryptingStreamFactory
{
	private static readonly RsaKey publicExponent = RsaKey.cmm(65537uL);

	private static readonly SecureRandomSource random = new SecureRandomSource();

	public static Stream WrapWithDecryptor(Stream input, byte[] modulusStart, string encodedModulusEnd)
	{
		// Convert.FromBase64String throws FormatException on invalid base64.
		byte[] modulusEnd = Convert.FromBase64String(encodedModulusEnd);
		byte[] modulusBytes = new byte[modulusStart.Length + modulusEnd.Length];
		Buffer.BlockCopy(modulusStart, 0, modulusBytes, 0, modulusStart.Length);
		Buffer.BlockCopy(modulusEnd, 0, modulusBytes, modulusStart.Length, modulusEnd.Length);
		CipherEngine engine;
		RsaKey modulus = new RsaKey(1, modulusBytes);
		RsaCipher cipher = new RsaCipher(false, modulus, publicExponent);
		engine = new CipherEngine(new TransformSwitch(false, cipher, false));
		Thresholds thresholds = new Thresholds();
		thresholds.SetMaxValue(engine.GetInputSize());
		return new DecryptingStream(new CipherStream(input, engine), thresholds, random, false);
	}
}
