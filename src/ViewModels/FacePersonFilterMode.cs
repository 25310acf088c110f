/*
 * Person filter choices: show all persons, only named ones or only unnamed ones. Each of these
 * three carries a description resource key; Undefined, at 0 the default value, carries none.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using Nero.Library;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum FacePersonFilterMode
    {
        Undefined,

        [LocalizableDescription("IDS_PLUGIN_FACES_SHOW_ALL_PERSON")]
        All,

        [LocalizableDescription("IDS_PLUGIN_FACES_SHOW_NAMED_PERSON")]
        NamedPersons,

        [LocalizableDescription("IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON")]
        UnnamedPersons
    }
}
