namespace LORREVEX.Framework.Controls
{
  /// <summary>
  /// Flashing modes of a short circuit marker.
  /// </summary>
  public enum ShortCircuitMarkerFlashingMode
  {
    None = 0,
    Normal = 1,
    Inverse = 2
  }

  /// <summary>
  /// Shapes of a short circuit marker.
  /// </summary>
  public enum ShortCircuitMarkerType
  {
    Circle = 0,
    Rectangle = 1,
    RoundRectangle = 2
  }

  /// <summary>
  /// Rotation and flipping of a short circuit image.
  /// </summary>
  public enum ShortCircuitRotateFlipType
  {
    /// <summary>
    /// Members 10 to 17 describe the same transforms as 0 to 7, for example Rotate180FlipXY leaves
    /// the image unchanged like RotateNoneFlipNone, yet they keep distinct values.
    /// </summary>
    RotateNoneFlipNone = 0,
    Rotate180FlipXY = 10,
    Rotate90FlipNone = 1,
    Rotate270FlipXY = 11,
    Rotate180FlipNone = 2,
    RotateNoneFlipXY = 12,
    Rotate270FlipNone = 3,
    Rotate90FlipXY = 13,
    RotateNoneFlipX = 4,
    Rotate180FlipY = 14,
    Rotate90FlipX = 5,
    Rotate270FlipY = 15,
    Rotate180FlipX = 6,
    RotateNoneFlipY = 16,
    Rotate270FlipX = 7,
    Rotate90FlipY = 17
  }
}
