namespace DeepSoundDesktop.Helpers;

/// <summary>
/// The signed-in user, filled at sign-in or from the stored login at startup.
/// </summary>
public static class UserDetails
{
    public static long UserID { get; set; }
    public static string Username { get; set; }
    public static string Avatar { get; set; }
    public static long IsPro { get; set; }
    public static string IsArtist { get; set; }
    public static long Admin { get; set; }
}
