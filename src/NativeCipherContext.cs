/*
 * Holds a native crypto library algorithm handle and key handle opened for an RSA key, plus block
 * and buffer sizes derived from the key size; Dispose releases both handles.
 */
using System;
using System.Security.Cryptography;
using SharedUtils;

sealed partial class NativeCipherContext : IBlockTransform, IDisposable
{
	protected CryptoLibrary.AlgorithmHandle contextHandle;
	protected CryptoLibrary.KeyHandle keyHandle;
	protected int blockSize;
	int inputSize;
	int outputSize;
	byte[] inputBuffer;
	byte[] outputBuffer;
	bool isFinal;

	/// <summary>
	/// A null key throws before any handle is opened. The sizes depend on key size and direction,
	/// and two nested CryptoLibraryResult calls then take the context handle and, from the exported
	/// key blob and its type, the key handle.
	/// </summary>
	protected NativeCipherContext(bool encrypting, RsaCipher key)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		int keySize = key.GetKey().GetKeySize();
		blockSize = ComputeBlockSize(keySize);
		this.SetInputSize(ComputeInputSize(keySize, encrypting));
		this.SetOutputSize(ComputeOutputSize(keySize, encrypting));
		CryptoLibrary.CryptoLibraryResult(CryptoLibrary.CryptoLibraryResult(out contextHandle, CryptoLibrary.SYM_ALGO_AES_128, 0u));
		string blobType;
		byte[] data = ExportKeyBlob(key, out blobType);
		CryptoLibrary.CryptoLibraryResult(CryptoLibrary.CryptoLibraryResult(contextHandle, IntPtr.Zero, blobType, IntPtr.Zero, out keyHandle, data, data.Length, 64u));
	}

	static bool isSupported = true;

	/// <summary>
	/// Each handle is nulled after disposal, so a second Dispose call skips both.
	/// </summary>
	public void Dispose()
	{
		if (contextHandle != null) {
			contextHandle.Dispose();
			contextHandle = null;
		}
		if (keyHandle != null) {
			keyHandle.Dispose();
			keyHandle = null;
		}
	}
}
