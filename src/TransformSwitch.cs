using System;
using System.Security.Cryptography;

/// <summary>
/// Block transform that uses a native implementation when allowed and swaps permanently to the
/// managed one on the first native failure.
/// </summary>
internal sealed class TransformSwitch : IBlockTransform, IDisposable
{
    private readonly RsaCipher cipher;
    private readonly bool decryption;
    private readonly bool partialBlockDecrypt;
    private readonly int outputBlockSize;
    private readonly int inputBlockSize;
    private TransformSwitch.ActiveTransform current;
    private bool created;
    private readonly object syncRoot = new object();

    /// <summary>
    ///     Initializes a new instance of the <see cref="TransformSwitch" /> class.
    /// </summary>
    /// <param name="decryption">if set to <c>true</c> [decryption].</param>
    /// <param name="cipher">The cipher.</param>
    /// <param name="doPartialBlockDecrypt">if set to <c>true</c> [do partial block decrypt].</param>
    public TransformSwitch(bool decryption, RsaCipher cipher, bool doPartialBlockDecrypt = false)
    {
        this.decryption = decryption;
        this.cipher = cipher;
        this.partialBlockDecrypt = doPartialBlockDecrypt;

        // Unconditionally overrides the constructor argument, so EnsureTransform always picks the
        // managed path.
        this.partialBlockDecrypt = true;

        // Block sizes come from the key size in bits. Example: 1024 bits encrypts 127-byte input
        // blocks into 128-byte output blocks; decryption is the reverse.
        int inputBlockSizeInBits = cipher.etq().eqc();
        this.outputBlockSize = TransformSwitch.CalculateOutputSize(inputBlockSizeInBits, decryption);
        this.inputBlockSize = TransformSwitch.CalculateInputSize(inputBlockSizeInBits, decryption);
    }

    /// <summary>
    /// Returns the decryption flag as given to the constructor.
    /// </summary>
    public bool IsEncrypting()
    {
        return this.decryption;
    }

    /// <summary>Gets the size of the output block.</summary>
    /// <value>The size of the output block.</value>
    public int GetOutputSize()
    {
        return this.outputBlockSize;
    }

    /// <summary>
    ///     Gets the size of the input block.
    /// </summary>
    /// <value>
    ///     The size of the input block.
    /// </value>
    public int GetInputSize()
    {
        return this.inputBlockSize;
    }

    /// <summary>
    ///     Calculates the size of the output block.
    /// </summary>
    /// <param name="inputBlockSizeInBits">Size of the input block size in bits.</param>
    /// <param name="decryption">if set to <c>true</c> [decryption].</param>
    /// <returns></returns>
    private static int CalculateOutputSize(int inputBlockSizeInBits, bool decryption)
    {
        return decryption ? (inputBlockSizeInBits - 1) / 8 : (inputBlockSizeInBits + 7) / 8;
    }

    /// <summary>
    ///     Calculates the size of input block.
    /// </summary>
    /// <param name="inputBlockSizeInBits">Size of the input block size in bits.</param>
    /// <param name="decryption">if set to <c>true</c> [decryption].</param>
    /// <returns></returns>
    private static int CalculateInputSize(int inputBlockSizeInBits, bool decryption)
    {
        return decryption ? (inputBlockSizeInBits + 7) / 8 : (inputBlockSizeInBits - 1) / 8;
    }

    /// <summary>
    ///     Transforms the specified input bytes.
    /// </summary>
    /// <param name="inputBytes">The input bytes.</param>
    /// <param name="inputOffset">The input offset.</param>
    /// <param name="inputCount">The input count.</param>
    /// <param name="outBytes">The out bytes.</param>
    /// <param name="outOffset">The out offset.</param>
    /// <param name="rngCtx">The random number generator ctx.</param>
    /// <returns></returns>
    public int TransformBlock(byte[] inputBytes, int inputOffset, int inputCount, byte[] outBytes,
        int outOffset, RandomNumberGenerator rngCtx)
    {
        /* Retrieves the Current cipher in a thread safe manner */
        this.EnsureTransform();
        // The reference is read once so a concurrent switch cannot change the transform between
        // the call and the retry check.
        TransformSwitch.ActiveTransform currentCipher = this.current;

        try
        {
            /* Try calling the method as is */
            return currentCipher.Transform.TransformBlock(inputBytes, inputOffset, inputCount, outBytes,
                outOffset, rngCtx);
        }
        catch when (currentCipher.IsFallback)
        {
            /* When the native transform fails, switch to the managed one and retry */
            this.SwitchToManaged();
            currentCipher = this.current;
            return currentCipher.Transform.TransformBlock(inputBytes, inputOffset, inputCount, outBytes,
                outOffset, rngCtx);
        }
    }

    /// <summary>
    ///     Attempts to replaces the instance cipher with the managed class.
    /// </summary>
    private void SwitchToManaged()
    {
        /* Create the instance if needed in a thread safe manner */
        object lockObject = this.syncRoot;
        System.Threading.Monitor.Enter(lockObject);
        try
        {
            TransformSwitch.ActiveTransform currentCipher = this.current;

            /* Already using the managed transform */
            if (!currentCipher.IsFallback) return;

            /* Otherwise, try to dispose the alg if possible and replace with managed */
            try
            {
                var disposable = currentCipher.Transform as IDisposable;
                // Dispose errors are swallowed so a broken native transform cannot block the swap.
                disposable?.Dispose();
            }
            catch
            {
                /* Ignored */
            }

            IBlockTransform alg = this.CreateManaged(this.decryption, this.cipher);
            if (alg == null) throw new System.InvalidOperationException();

            /* Replace the instance with the managed instance */
            this.current = new TransformSwitch.ActiveTransform {IsFallback = false, Transform = alg};
        }
        finally
        {
            System.Threading.Monitor.Exit(lockObject);
        }
    }

    /// <summary>
    ///     Creates the cipher instance if needed.
    /// </summary>
    private void EnsureTransform()
    {
        /* Return in case the instance was already created */
        if (this.created)
            return;

        /* Create the instance if needed in a thread safe manner */
        object lockObject = this.syncRoot;
        System.Threading.Monitor.Enter(lockObject);
        try
        {
            /* Double check inside the lock */
            if (!this.created)
            {
                /* Try using native implementations if allowed */
                IBlockTransform alg;
                // CreateAlternate runs only when partial-block decryption is off. A null result
                // falls through to managed.
                if (!this.partialBlockDecrypt && (alg = this.CreateAlternate(this.decryption, this.cipher)) != null)
                {
                    this.current = new TransformSwitch.ActiveTransform {IsFallback = true, Transform = alg};
                }
                else
                {
                    /* Otherwise create managed instance */
                    alg = this.CreateManaged(this.decryption, this.cipher);
                    if (alg == null) throw new System.InvalidOperationException();

                    this.current = new TransformSwitch.ActiveTransform {IsFallback = false, Transform = alg};
                }

                /* Mark the instance created with that setting */
                this.created = true;
            }
        }
        finally
        {
            System.Threading.Monitor.Exit(lockObject);
        }
    }

    /// <summary>
    /// Factory for the managed transform. A null result makes the callers throw
    /// InvalidOperationException.
    /// </summary>
    protected IBlockTransform CreateManaged(bool decryption, RsaCipher cipher)
    {
        return new RandomizedHashSource(decryption, cipher);
    }

    protected IBlockTransform CreateAlternate(bool decryption, RsaCipher cipher)
    {
        return NativeCipherContext.dkf(decryption, cipher);
    }

    /// <inheritdoc />
    /// <summary>
    ///     Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        /* Dispose only if disposable */
        var disposable = this.current?.Transform as IDisposable;

        if (disposable != null)
        {
            /* Dispose and set to null */
            disposable.Dispose();
            this.current = null;
        }
    }

    /// <summary>
    /// IsFallback is true for the native transform, which marks it as replaceable on failure.
    /// </summary>
    private sealed class ActiveTransform
    {
        public bool IsFallback;
        public IBlockTransform Transform;
    }
}
