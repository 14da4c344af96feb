//------------------------------------------------------------------------------
// Strongly typed access to Language/LocalResource.resx, in the shape its generator gives.
//------------------------------------------------------------------------------
using System.Globalization;
using System.Resources;

namespace DeepSoundDesktop.Language;

public class LocalResource
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    public static ResourceManager ResourceManager =>
        resourceMan ??= new ResourceManager("DeepSoundDesktop.Language.LocalResource", typeof(LocalResource).Assembly);

    public static CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    public static string Lbl2_ImportSong_YoutubeMsg => ResourceManager.GetString("Lbl2_ImportSong_YoutubeMsg", resourceCulture);

    public static string Lbl_User => ResourceManager.GetString("Lbl_User", resourceCulture);

    public static string btn_Follow => ResourceManager.GetString("btn_Follow", resourceCulture);

    public static string btn_Following => ResourceManager.GetString("btn_Following", resourceCulture);

    public static string btn_Pause => ResourceManager.GetString("btn_Pause", resourceCulture);

    public static string btn_Play => ResourceManager.GetString("btn_Play", resourceCulture);

    public static string label_Login => ResourceManager.GetString("label_Login", resourceCulture);

    public static string label_PleaseWait => ResourceManager.GetString("label_PleaseWait", resourceCulture);

    public static string label_Please_Check_Your_Internet => ResourceManager.GetString("label_Please_Check_Your_Internet", resourceCulture);

    public static string label_Please_Confirm_Password => ResourceManager.GetString("label_Please_Confirm_Password", resourceCulture);

    public static string label_Please_Write_Your_Email => ResourceManager.GetString("label_Please_Write_Your_Email", resourceCulture);

    public static string label_Please_Write_Your_Password => ResourceManager.GetString("label_Please_Write_Your_Password", resourceCulture);

    public static string label_Please_Write_Your_Username => ResourceManager.GetString("label_Please_Write_Your_Username", resourceCulture);

    public static string label_ProUser => ResourceManager.GetString("label_ProUser", resourceCulture);

    public static string label_RegularUser => ResourceManager.GetString("label_RegularUser", resourceCulture);

    public static string label_RightSmallTextSignUp => ResourceManager.GetString("label_RightSmallTextSignUp", resourceCulture);

    public static string label_RightTextLogin => ResourceManager.GetString("label_RightTextLogin", resourceCulture);

    public static string label_SignUp => ResourceManager.GetString("label_SignUp", resourceCulture);

    public static string label_Songs => ResourceManager.GetString("label_Songs", resourceCulture);
}
