using AutoMapper;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Helpers.Model.FodyClasses;

namespace DeepSoundDesktop.Helpers;

/// <summary>
/// Copies tracks between the client's SoundDataObject and the bindable SongDataClass, every
/// property included.
/// </summary>
public static class ClassMapper
{
    public static IMapper Mapper { get; private set; }

    public static void SetMappers()
    {
        var configuration = new MapperConfiguration(cfg =>
        {
            cfg.CreateMap<SoundDataObject, SongDataClass>().ReverseMap();
            cfg.CreateMap<SongDataClass, SongDataClass>();
        });
        Mapper = configuration.CreateMapper();
    }
}
