using System;

/// <summary>
/// The only public contract in this file. Dispose ends the buffer's lifetime, so GetBytes should
/// not be called after it.
/// </summary>
public interface IBufferPool : IDisposable
{
    int GetLength();
    byte[] GetBytes();
    /// <summary>
    /// This overload takes a count and returns that many bytes.
    /// </summary>
    byte[] GetBytes(int count);
    void SetBytes(byte[] data);
}
