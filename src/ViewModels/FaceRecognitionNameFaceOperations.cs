/*
 * Adds an "add face" button to the image-edit view mode's taskbar that starts face naming. The
 * button's command is bound by path to StartNamingFaceCommand, resolved against its DataContext,
 * the shared FaceRecognitionNameFaceViewModel.Instance. The default and hover icons are the same
 * image, so hovering does not change the icon; only the disabled state has a separate one.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Data;
    using Resources;
    using Sdk.ComponentModel;
    using Elnolin.Sdk.Attributes;
    using Elnolin.Sdk.Composition;

    public static class FaceRecognitionNameFaceOperations
    {
        /// <summary>
        /// Position of the button among the prioritized taskbar items placed at the left top.
        /// </summary>
        private const int NamingFaceButtonPriority = 1005;

        /// <summary>
        /// The attribute exports this item for the "MainViewMode.ImageEdit" mode; its getter builds
        /// a new TaskbarItem, button factory and bindings on every read.
        /// </summary>
        [ExportTaskbarItem("MainViewMode.ImageEdit")]
        public static ITaskbarItem NameFaceButtonTaskbarItem
        {
            get
            {
                // Width 90 and automation id "NameFace" are fixed; caption and tooltip come from
                // localized resources.
                return new TaskbarItem
                    {
                        Prio1 = new Prio1TaskbarItemDescription
                            {
                                Priority = NamingFaceButtonPriority,
                                Placement = Prio1Placement.LeftTop,
                                ButtonWidth = 90,
                                Factory = new Prio1ButtonFactory
                                    {
                                        AutomationId = "NameFace",
                                        Caption = global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_ADD_FACE,
                                        Icons = new ButtonIconSet
                                            {
                                                Default = new Uri("pack://application:,,,/MediaHub.Sdk;Component/Resources/Icons/icon_AddPerson_24.png"),
                                                Disabled = new Uri("pack://application:,,,/MediaHub.Sdk;Component/Resources/Icons/icon_AddPerson_disabled_24.png"),
                                                Hover = new Uri("pack://application:,,,/MediaHub.Sdk;Component/Resources/Icons/icon_AddPerson_24.png")
                                            },
                                        Bindings = new Dictionary<DependencyProperty, BindingBase>
                                            {
                                                {
                                                    System.Windows.Controls.Primitives.ButtonBase.CommandProperty,
                                                    new Binding("StartNamingFaceCommand")
                                                }
                                            },
                                        ToolTip = global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_START_NAMING_FACES,
                                        DataContext = FaceRecognitionNameFaceViewModel.Instance
                                    }
                            }
                    };
            }
        }
    }
}
