/*
 * Renders one flow at a time over a shared time axis running from the start time to the end time.
 * The constructor makes a fully transparent base bitmap. RenderFlow clones it and paints the
 * flow's span, either as solid columns or, for a conversation flow with an ack buffer when asked,
 * as a histogram centred on the middle row.
 */
using System;
using System.Drawing;

internal sealed class TimelineBitmap {
  private readonly int width;
  private readonly int height;
  private DateTime startTime;
  private DateTime endTime;
  private long durationTicks;
  private Bitmap bitmap;
  /// <summary>
  /// Flow times outside 1970 through 2099 are clamped to these bounds before they are mapped to
  /// columns.
  /// </summary>
  private readonly DateTime minTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
  private readonly DateTime maxTime = new DateTime(2099, 12, 31, 0, 0, 0, DateTimeKind.Utc);
  
  internal TimelineBitmap(DateTime startTime, DateTime endTime, int flowCount): this(startTime, endTime, CalculateSize(flowCount, 104857600)) {
  }
  
  internal TimelineBitmap(DateTime startTime, DateTime endTime, Size size): this(startTime, endTime, size.Width, size.Height) {
  }
  
  internal TimelineBitmap(DateTime startTime, DateTime endTime, int width, int height) {
    this.startTime = startTime;
    this.endTime = endTime;
    this.durationTicks = this.endTime.Subtract(this.startTime).Ticks;
    this.width = width;
    this.height = height;
    this.bitmap = new Bitmap(this.width, this.height);
    for(int x = 0; x < this.width; x++) {
      for(int y = 0; y < this.height; y++) {
        this.bitmap.SetPixel(x, y, Color.Transparent);
      }
    }
  }
  
  internal Bitmap GetBitmap() {
    return this.bitmap;
  }
  
  internal int Width() {
    return this.width;
  }
  
  internal int Height() {
    return this.height;
  }
  
  /// <summary>
  /// Gives each flow the budget divided by three times the flow count, in pixels, keeping a 32:1
  /// shape at or below 512 by 16. For example, 1000 flows get 34952 and the full 512 by 16, while
  /// 10000 get 3495 and 334 by 10. Counts outside 1 to 100000 get 1 by 1.
  /// </summary>
  private static Size CalculateSize(int flowCount, int memoryBudget) {
    if(flowCount < 1 || flowCount > 100000) {
      return new Size(1, 1);
    }
    int pixelsPerFlow = memoryBudget / (3 * flowCount);
    int maxWidth = 512;
    int maxHeight = 16;
    if(pixelsPerFlow < maxWidth * maxHeight) {
      double aspectRatio = (double)maxWidth / (double)maxHeight;
      int scaledWidth = (int)(Math.Sqrt(pixelsPerFlow / aspectRatio) * aspectRatio);
      int scaledHeight = (int)Math.Sqrt(pixelsPerFlow / aspectRatio);
      return new Size(scaledWidth, scaledHeight);
    }
    return new Size(maxWidth, maxHeight);
  }
  
  /// <summary>
  /// Maps time linearly onto the width: over a 10-second span and 512 columns, 2.5 seconds in gives
  /// column 128. Times before the start clamp to 0, and a zero-length span puts everything at 0.
  /// </summary>
  private int GetX(DateTime timestamp) {
    if(this.durationTicks == 0) {
      return 0;
    }
    return Math.Max(0, (int)(timestamp.Subtract(this.startTime).Ticks * this.width / this.durationTicks));
  }
  
  internal Bitmap RenderFlow(IFlow flow, bool showSegmentSizes) {
    if(this.width > 0 && this.height > 0) {
      Bitmap image = (Bitmap)this.bitmap.Clone();
      Color color = flow.FiveTuple.GetColor();
      int startX;
      if(flow.GetStartTime() < this.minTime) {
        startX = this.GetX(this.minTime);
      } else {
        startX = this.GetX(flow.GetStartTime());
      }
      int endX;
      if(flow.GetEndTime() > this.maxTime) {
        endX = this.GetX(this.maxTime);
      } else {
        endX = this.GetX(flow.GetEndTime());
      }
      if(showSegmentSizes && flow is ConversationFlow && ((ConversationFlow)flow).GetAckBuffer() != null) {
        int[] columns;
        int maxValue;
        if(startX == endX) {
          columns = ((ConversationFlow)flow).GetAckBuffer().GetHistogram(1, out maxValue);
        } else {
          columns = ((ConversationFlow)flow).GetAckBuffer().GetHistogram(endX - startX, out maxValue);
        }
        if(maxValue > 0) {
          for(int column = 0; column < columns.Length; column++) {
            for(int y = 0; y < this.height * columns[column] / maxValue && startX + column < this.width; y++) {
              // Rows grow outward from the middle in turn: y = 0, 1, 2, 3, 4, 5 give offsets 0, 0,
              // -1, 1, -2, 2, so the middle row is painted twice.
              image.SetPixel(startX + column, this.height / 2 + y * (y % 2) / 2 - y * ((y + 1) % 2) / 2, color);
            }
          }
        }
      } else {
        for(int x = startX; x <= endX && x < this.width; x++) {
          for(int y = 0; y < this.height; y++) {
            image.SetPixel(x, y, color);
          }
        }
      }
      return image;
    }
    // With no area, the shared base bitmap itself is returned, not a copy.
    return this.bitmap;
  }
}
