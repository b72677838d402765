namespace DeepNorthStaffVisuals;

/// <summary>
/// Defaults: stretch 1 and no shift, the same as having no fix.
/// </summary>
internal sealed class Fix
{
  /* Multiplies the fit's calculated stretch. */
  public double Stretch { get; set; } = 1;

  /// <summary>
  /// Shift along the target's main axis, as a fraction of its size.
  /// </summary>
  public double Along { get; set; }

  /// <summary>
  /// Shift along the target's side axis, as a fraction of its size.
  /// </summary>
  public double Across { get; set; }

  /* The kind whose donor is used in place of the weapon's own. */
  public Kind DonorKind { get; set; }
}
