/*
 * Adapts a HashEngine to IBlockTransform. The engine is initialized with the direction flag and
 * RSA key, and its block sizes are read once at construction. Each TransformBlock call converts
 * the input bytes to an RsaKey, processes it, and writes the result into the output buffer.
 */
using System.Security.Cryptography;
using SharedUtils;

sealed class RandomizedHashSource : IBlockTransform
{
	private HashEngine engine;
	private readonly int outputSize;
	private readonly int inputSize;

	public RandomizedHashSource(bool encrypting, RsaCipher key)
	{
		engine = new HashEngine();
		engine.Initialize(encrypting, key);
		outputSize = engine.GetOutputBlockSize();
		inputSize = engine.GetInputBlockSize();
	}

	public int GetOutputSize() { return outputSize; }

	public int GetInputSize() { return inputSize; }

	public int TransformBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset, RandomNumberGenerator random)
	{
		RsaKey value = engine.ConvertInput(input, inputOffset, length);
		RsaKey result = engine.ProcessBlock(value);
		return engine.ConvertOutput(result, output, outputOffset);
	}
}
