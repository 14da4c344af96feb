namespace DeepSoundDesktop.Properties;

/// <summary>
/// The condition an assertion requires of a marked value. The numeric values 0 to 3 are fixed
/// explicitly.
/// </summary>
public enum AssertionConditionType
{
    /// <summary>
    /// Indicates that the marked value is required to be <see langword="true" />.
    /// </summary>
    IS_TRUE = 0,
    /// <summary>
    /// Indicates that the marked value is required to be <see langword="false" />.
    /// </summary>
    IS_FALSE = 1,
    /// <summary>
    /// Indicates that the marked value is required to be <see langword="null" />.
    /// </summary>
    IS_NULL = 2,
    /// <summary>
    /// Indicates that the marked value is required to be not <see langword="null" />.
    /// </summary>
    IS_NOT_NULL = 3
}
