// Stand-in of the host SDK (Genetec.Sdk): the encoding of archived frames. The data file names it per metadata
// stream ("encoding"); only the value the project compares with exists.
namespace Genetec.Sdk.Media.Video;

public enum EncodingType
{
    MetaDataOnvif,
}
