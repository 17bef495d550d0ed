/*
 * Zeroes a referenced byte, int, long or char by reading a volatile field that is never assigned,
 * then writes the result to a second volatile field. Clear passes through to Array.Clear, and its
 * one-argument form clears as many elements as the first dimension holds.
 */
using System;

internal static class MemoryFence {
  private static volatile int zero;
  
  private static volatile int sink;
  
  public static void Reset(ref System.Byte value) {
    value = (System.Byte)zero;
    sink = value;
  }
  
  public static void Reset(ref System.Int32 value) {
    value = (System.Int32)zero;
    sink = value;
  }
  
  public static void Reset(ref System.Int64 value) {
    value = (System.Int64)zero;
    sink = (System.Int32)value;
  }
  
  public static void Reset(ref System.Char value) {
    value = (System.Char)zero;
    sink = value;
  }
  
  public static void Clear(System.Array array, int index, int length) {
    Array.Clear(array, index, length);
  }
  
  public static void Clear(System.Array array) {
    Clear(array, 0, array.GetLength(0));
  }
}
