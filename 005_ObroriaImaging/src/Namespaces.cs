// These namespaces are named in usings only; no type of them is used.
namespace Obroria.Imaging.BitmapExtension { }
namespace Obroria.Imaging.Morphology { }
namespace Obroria.Imaging.ColorConvert { }
