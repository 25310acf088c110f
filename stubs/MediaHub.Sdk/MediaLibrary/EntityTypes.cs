// Stand-in for the host's media library entity types: faces, persons, files, folders, drives and face groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Nero.Framework.SmmContracts.MediaLibrary;

namespace Nero.Framework.MediaLibrary
{
    /// <summary>A face's state; the names that stand for one state share its value.</summary>
    public enum FaceState
    {
        Unassigned = 0,
        EmptyFace = Unassigned,

        /// <summary>A face of an unnamed person.</summary>
        Unmatched = 1,
        Unnamed = Unmatched,
        UnnamedFace = Unmatched,
        UnknownFace = Unmatched,
        NewlyIdentified = Unmatched,

        /// <summary>A face suggested for a person.</summary>
        ConflictResolved = 2,
        Suggested = ConflictResolved,
        SuggestedFace = ConflictResolved,
        KnownFaceUnconfirmed = ConflictResolved,
        Unconfirmed = ConflictResolved,
        SemiIdentified = ConflictResolved,

        /// <summary>A face matched to a suggested face; shown as suggested.</summary>
        ConflictedResolved = 3,
        MirroredFace = ConflictedResolved,
        Identified = ConflictedResolved,
        UnnamedFaceConfirmed = ConflictedResolved,

        Ignored = 4,
        Ignorable = 5,

        /// <summary>A face confirmed for a person.</summary>
        Confirmed = 6,
        Named = Confirmed,
        ConfirmedFace = Confirmed,
        KnownFaceConfirmed = Confirmed,
        FaceStateConfirmed = Confirmed,
        ConfirmedPersons = Confirmed,
        ConfirmedPersonsGroup = Confirmed,
        ConfirmedFacesGroup = Confirmed,

        Deleted = 7,
    }

    /// <summary>How a face group sorts its faces; groups at RecentlyUsed or above are kept apart from the user's groups.</summary>
    public enum FaceGroupSortingMode
    {
        Timeline = 0,
        Alphabetical = 1,
        RecentlyUsed = 2,
    }

    public class Face : EntityObject
    {
        public long PKFace { get { return Get<long>("PKFace"); } set { Set("PKFace", value); } }
        public long FKFile { get { return Get<long>("FKFile"); } set { Set("FKFile", value); } }
        public long FKPerson { get { return Get<long>("FKPerson"); } set { Set("FKPerson", value); } }
        public long FKMatchingFace { get { return Get<long>("FKMatchingFace"); } set { Set("FKMatchingFace", value); } }
        public double MatchingScore { get { return Get<double>("MatchingScore"); } set { Set("MatchingScore", value); } }
        public int StateInternal { get { return Get<int>("StateInternal"); } set { Set("StateInternal", value); } }
        public string Guid { get { return Get<string>("Guid"); } set { Set("Guid", value); } }
        public string Location { get { return Get<string>("Location"); } set { Set("Location", value); } }
        public bool? IsManual { get { return Get<bool?>("IsManual"); } set { Set("IsManual", value); } }
        public Elnolin.Sdk.Filter.FilterType FK_Filter_FaceType { get { return Get<Elnolin.Sdk.Filter.FilterType>("FK_Filter_FaceType"); } set { Set("FK_Filter_FaceType", value); } }
        public Elnolin.Sdk.Filter.TagSourceType FK_Filter_PersonTagSource { get { return Get<Elnolin.Sdk.Filter.TagSourceType>("FK_Filter_PersonTagSource"); } set { Set("FK_Filter_PersonTagSource", value); } }

        public FaceState State
        {
            get { return (FaceState)StateInternal; }
            set { StateInternal = (int)value; }
        }

        public static Face GetFace(Entities entities, long faceKey)
        {
            return entities.Face.FirstOrDefault(face => face.PKFace == faceKey);
        }

        public static Face CreateNewFace(Entities entities, long photoKey, string guid, string location)
        {
            var face = new Face
            {
                FKFile = photoKey,
                FKPerson = -1,
                FKMatchingFace = -1,
                Guid = guid,
                Location = location,
                State = FaceState.Unassigned
            };
            entities.AddToFace(face);
            return face;
        }
    }

    public class Person : EntityObject
    {
        public long PKPerson { get { return Get<long>("PKPerson"); } set { Set("PKPerson", value); } }
        public string PersonName { get { return Get<string>("PersonName"); } set { Set("PersonName", value); } }
        public long FKKeyFace { get { return Get<long>("FKKeyFace"); } set { Set("FKKeyFace", value); } }

        public static Person GetPerson(Entities entities, long personKey)
        {
            return entities.Person.FirstOrDefault(person => person.PKPerson == personKey);
        }

        public static Person CreateNewPerson(Entities entities, string personName, long keyFaceKey)
        {
            var person = new Person { PersonName = personName, FKKeyFace = keyFaceKey };
            entities.AddToPerson(person);
            return person;
        }
    }

    public class File : EntityObject
    {
        public File()
        {
            StateInternal = 0;
        }

        public long PKFile { get { return Get<long>("PKFile"); } set { Set("PKFile", value); } }
        public long FKFolder { get { return Get<long>("FKFolder"); } set { Set("FKFolder", value); } }
        public string DriveId { get { return Get<string>("DriveId"); } set { Set("DriveId", value); } }
        public string MediaKindString { get { return Get<string>("MediaKindString"); } set { Set("MediaKindString", value); } }
        public int? StateInternal { get { return Get<int?>("StateInternal"); } set { Set("StateInternal", value); } }
        public bool IsFaceDetected { get { return Get<bool>("IsFaceDetected"); } set { Set("IsFaceDetected", value); } }
        public int? Width { get { return Get<int?>("Width"); } set { Set("Width", value); } }
        public int? Height { get { return Get<int?>("Height"); } set { Set("Height", value); } }
        public Uri Uri { get { return Get<Uri>("Uri"); } set { Set("Uri", value); } }
        public DateTime FileModificationTime { get { return Get<DateTime>("FileModificationTime"); } set { Set("FileModificationTime", value); } }
        public string TagString { get { return Get<string>("TagString"); } set { Set("TagString", value); } }

        /// <summary>Whether the file is in the recycle bin.</summary>
        public bool IsRemoved
        {
            get { return ((StateInternal ?? 0) & (int)Nero.Framework.SmmContracts.MediaLibrary.FileState.Removed) != 0; }
            set { StateInternal = value ? (StateInternal ?? 0) | (int)Nero.Framework.SmmContracts.MediaLibrary.FileState.Removed : (StateInternal ?? 0) & ~(int)Nero.Framework.SmmContracts.MediaLibrary.FileState.Removed; }
        }

        public MediaKind MediaKind
        {
            get { return (MediaKind)Enum.Parse(typeof(MediaKind), MediaKindString ?? MediaKind.Unknown.ToString()); }
            set { MediaKindString = value.ToString(); }
        }

        /// <summary>The properties that changed at the save that reported this file modified.</summary>
        public IEnumerable<string> ChangedProperties { get; internal set; }

        /// <summary>Whether that save moved the file into or out of the recycle bin.</summary>
        public bool IsRemovedChanged { get; internal set; }

        public string FileName
        {
            get { return Uri == null ? null : System.IO.Path.GetFileNameWithoutExtension(Uri.LocalPath); }
        }

        public string Extension
        {
            get { return Uri == null ? null : System.IO.Path.GetExtension(Uri.LocalPath); }
        }

        /// <summary>Where the file's content is: downloaded for the files on this machine.</summary>
        public FileStates FileState
        {
            get { return Uri != null && Uri.IsFile ? FileStates.Downloaded : FileStates.UnKnown; }
        }

        /// <summary>The file's folder: its folder entity, or the folder its path names.</summary>
        public Folder Folder
        {
            get
            {
                var folder = Owner == null ? null : Owner.Folder.FirstOrDefault(item => item.PKFolder == FKFolder);
                if (folder != null || Uri == null)
                {
                    return folder;
                }

                var path = Uri.LocalPath;
                var driveEnd = path.IndexOf(':');
                var folderEnd = path.LastIndexOfAny(new[] { '\\', '/' });
                return new Folder
                {
                    FolderName = path.Substring(driveEnd + 1, folderEnd - driveEnd),
                    Volume = new Drive { VolumeName = driveEnd < 0 ? string.Empty : path.Substring(0, driveEnd + 1) }
                };
            }
        }

        public static File GetFile(Entities entities, long fileKey)
        {
            return entities.File.FirstOrDefault(file => file.PKFile == fileKey);
        }
    }

    public class Folder : EntityObject
    {
        public long PKFolder { get { return Get<long>("PKFolder"); } set { Set("PKFolder", value); } }
        public long FKDrive { get { return Get<long>("FKDrive"); } set { Set("FKDrive", value); } }
        public string FolderName { get { return Get<string>("FolderName"); } set { Set("FolderName", value); } }

        private Drive volume;

        /// <summary>The drive of the folder.</summary>
        public Drive Volume
        {
            get { return volume ?? (Owner == null ? null : Owner.Drive.FirstOrDefault(drive => drive.PKDrive == FKDrive)); }
            set { volume = value; }
        }
    }

    public class Drive : EntityObject
    {
        public long PKDrive { get { return Get<long>("PKDrive"); } set { Set("PKDrive", value); } }
        public string DriveId { get { return Get<string>("DriveId"); } set { Set("DriveId", value); } }
        public bool IsConnected { get { return Get<bool>("IsConnected"); } set { Set("IsConnected", value); } }
        public string VolumeName { get { return Get<string>("VolumeName"); } set { Set("VolumeName", value); } }
    }

    public class FaceGroup : EntityObject
    {
        public long PKGroup { get { return Get<long>("PKGroup"); } set { Set("PKGroup", value); } }
        public string GroupName { get { return Get<string>("GroupName"); } set { Set("GroupName", value); } }
        public int SortingMode { get { return Get<int>("SortingMode"); } set { Set("SortingMode", value); } }

        public FaceGroupSortingMode FaceGroupSortingMode
        {
            get { return (FaceGroupSortingMode)SortingMode; }
            set { SortingMode = (int)value; }
        }

        public static FaceGroup GetFaceGroup(Entities entities, long groupKey)
        {
            return entities.FaceGroup.FirstOrDefault(group => group.PKGroup == groupKey);
        }

        public static FaceGroup CreateNewFaceGroup(Entities entities, string groupName)
        {
            var group = new FaceGroup { GroupName = groupName };
            entities.AddToFaceGroup(group);
            return group;
        }
    }

    public class FaceGroupPerson : EntityObject
    {
        public long PKGroupPerson { get { return Get<long>("PKGroupPerson"); } set { Set("PKGroupPerson", value); } }
        public long FKGroup { get { return Get<long>("FKGroup"); } set { Set("FKGroup", value); } }
        public long FKPerson { get { return Get<long>("FKPerson"); } set { Set("FKPerson", value); } }

        public static FaceGroupPerson CreateFaceGroupPerson(long groupPersonKey, long groupKey, long personKey)
        {
            return new FaceGroupPerson { PKGroupPerson = groupPersonKey, FKGroup = groupKey, FKPerson = personKey };
        }
    }
}

namespace Nero.Framework.SmmContracts.MediaLibrary
{
    /// <summary>A file's kind; the names that stand for one kind share its value.</summary>
    public enum MediaKind
    {
        Unknown = 0,
        Photo = 1,
        PHOTO = Photo,
        Image = Photo,
        Picture = Photo,
        Pictures = Photo,
        Still = Photo,
        Video = 2,
        Audio = 3,
        Face = 4,
    }

    /// <summary>Where a file's content is.</summary>
    public enum FileStates
    {
        UnKnown,
        Downloaded,
        Offline,
    }

    public enum ErrorState
    {
        NoError,
        NoWriteAccess,
        ReadOnly,
        GeneralError,
    }

    [Flags]
    public enum FileState
    {
        None = 0,
        HasError = 1,
        Removed = 64,
    }
}
