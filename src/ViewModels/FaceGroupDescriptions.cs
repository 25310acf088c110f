using System.Globalization;
using System.ComponentModel;
using Elnolin.Plugins.FaceRecognition.Helpers;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>Groups faces into confirmed and suggested ones.</summary>
    public class FaceKindDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var face = item as FaceItemViewModel;
            // Items that are not faces get a null group name.
            return face == null ? null : face.FaceKindDescription;
        }
    }

    /// <summary>Groups faces by the face they are.</summary>
    public class FaceKeyDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var face = item as FaceItemViewModel;
            // The long key is boxed; groups match names by Equals, so equal keys share one group.
            return face == null ? null : face.FaceKey;
        }
    }

    /// <summary>Groups faces by their person: one stack a person.</summary>
    public class PersonKeyDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var face = item as FaceItemViewModel;
            // The invariant culture keeps one key's group name the same string under every
            // culture.
            return face == null ? null : face.PersonKey.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Groups an unnamed person's faces into confirmed and suggested ones.</summary>
    public class UnnamedFaceStateDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var face = item as FaceItemViewModel;
            return face == null ? null : face.UnnamedFaceState;
        }
    }

    /// <summary>Groups person stacks into named and unnamed persons.</summary>
    public class FaceStackGroupDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            // Works on person stack wrappers rather than faces, so it groups the stacks
            // themselves.
            var person = item as CollectionViewGroupWrapper;
            return person == null ? null : person.GroupingKind;
        }
    }
}
