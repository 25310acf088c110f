/*
 * Shows a person name as text and swaps in an AutoCompleteTextBox to edit it. IsEditingName drives
 * the swap. Setting it true creates or reuses the edit box, seeds it from DisplayText and focuses
 * it. Setting it false writes the box's text back into DisplayText and restores the text block.
 * Editing starts on F2 or a left click and ends on Escape, text confirmation or unload, with keys
 * arriving through the nearest focusable ancestor, which is hooked on Loaded and unhooked on
 * Unloaded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Nero.Library;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.Helper;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    public partial class PersonNameEditBox : UserControl
    {
        #region Fields

        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(
            "DisplayText", typeof(string), typeof(PersonNameEditBox));

        /// <summary>
        /// Two-way by default, so a binding to a view-model flag sees edits start and end;
        /// IsEditingName_Changed performs the swap.
        /// </summary>
        public static readonly DependencyProperty IsEditingNameProperty = DependencyProperty.Register(
            "IsEditingName", typeof(bool), typeof(PersonNameEditBox),
            new FrameworkPropertyMetadata(
                false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsEditingName_Changed));

        /// <summary>
        /// Registered as attached with no metadata, so it reads 0.0 until set; only a positive
        /// value replaces the edit box width.
        /// </summary>
        public static readonly DependencyProperty EditBoxWidthProperty = DependencyProperty.RegisterAttached(
            "EditBoxWidth", typeof(double), typeof(PersonNameEditBox));

        #endregion Fields

        /// <summary>
        /// Nearest focusable ancestor, or null when there is none; null also disables
        /// click-to-edit.
        /// </summary>
        private FrameworkElement focusableParent;
        /// <summary>
        /// Created on the first edit and reused afterwards; it stays in root while hidden.
        /// </summary>
        private AutoCompleteTextBox textBox;

        #region Constructors

        public PersonNameEditBox()
        {
            this.InitializeComponent();
        }

        #endregion

        public string DisplayText
        {
            get { return (string) this.GetValue(DisplayTextProperty); }
            set { this.SetValue(DisplayTextProperty, value); }
        }

        public bool IsEditingName
        {
            get { return (bool) this.GetValue(IsEditingNameProperty); }
            set { this.SetValue(IsEditingNameProperty, value); }
        }

        #region Methods

        private static void IsEditingName_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Skips notifications whose value did not change, so TextConfirmed is subscribed once
            // per switch to true and removed once per switch to false.
            if (!e.NewValue.Equals(e.OldValue))
            {
                ((PersonNameEditBox) sender).IsEditingName_Changed((bool) e.NewValue);
            }
        }

        public static double GetEditBoxWidth(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (double) target.GetValue(EditBoxWidthProperty);
        }

        public static void SetEditBoxWidth(DependencyObject target, double value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(EditBoxWidthProperty, value);
        }

        /// <summary>
        /// Loaded can fire again after Unloaded, so the ancestor lookup and handler attach repeat
        /// here, matched by the detach in self_Unloaded.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // 非当前视图的元素索引不移除，无需注意该事件
            this.focusableParent = this.TryFindAncestor<FrameworkElement>(item => item.Focusable);
            if (this.focusableParent != null)
            {
                // 因为当前元素 Focusable = false，导致按键无法事件冒泡，故监测该处理。
                this.focusableParent.KeyDown += this.focusableParent_KeyDown;
            }
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.focusableParent != null)
            {
                this.focusableParent.KeyDown -= this.focusableParent_KeyDown;
                this.focusableParent = null;
            }
            // Ends any edit on unload, which commits the edit box text to DisplayText.
            this.IsEditingName = false;
        }

        private void focusableParent_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 starts editing even if editing is already on; the unchanged value then triggers
            // nothing.
            if (e.Key == Key.F2)
            {
                this.IsEditingName = true;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Escape && this.IsEditingName)
            {
                textBox.Visibility = Visibility.Collapsed;
                textBlock.Visibility = Visibility.Visible;

                // 丢失模板的引用，无法在triggerproperty中设置Bind
                if (textBox != null)
                {
                    // Resetting the box text before ending the edit makes the false branch write
                    // back the old name: with DisplayText "Ann" and "Bob" typed, Escape leaves
                    // "Ann".
                    textBox.Text = this.DisplayText;
                }
                this.IsEditingName = false;
                e.Handled = true;
            }
        }

        private void textBox_TextConfirmed(object sender, TextConfirmedEventArgs e)
        {
            // Ending the edit here commits the typed text through the false branch.
            this.IsEditingName = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Click-to-edit works only when a focusable ancestor was found on Loaded.
            if (this.focusableParent != null)
            {
                // 行选择状态时，切换编辑
                this.IsEditingName = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // 屏蔽双击事件（双击可弹出编辑框）
            if (this.IsEditingName)
            {
                // Marked handled while editing, so later handlers that skip handled events do not
                // react to double clicks inside the edit box.
                e.Handled = true;
            }

            base.OnMouseDoubleClick(e);
        }

        private void IsEditingName_Changed(bool newValue)
        {
            if (newValue)
            {
                // First edit only: the box is built, added to root and bound once.
                if (textBox == null)
                {
                    this.textBox = new AutoCompleteTextBox
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Width = this.ActualWidth
                    };
                    this.textBox.inputTextBox.BorderThickness = new Thickness(0);
                    this.root.Children.Add(this.textBox);

                    // Width follows this control's ActualWidth one way until a positive
                    // EditBoxWidth sets a local value, which replaces this binding.
                    BindingOperations.SetBinding(
                        this.textBox, WidthProperty,
                        new Binding("ActualWidth")
                        {
                            Source = this,
                            Mode = BindingMode.OneWay
                        });
                    // Two-way so the box can end the edit itself by clearing its IsEditing.
                    BindingOperations.SetBinding(
                        this.textBox, AutoCompleteTextBox.IsEditingProperty,
                        new Binding("IsEditingName")
                        {
                            Source = this,
                            Mode = BindingMode.TwoWay
                        });
                }
                // Subscribed on each start of editing and removed again in the false branch.
                this.textBox.TextConfirmed += this.textBox_TextConfirmed;

                // 从 DependencyProperty 读取自定义的宽度
                try
                {
                    var editWidth = GetEditBoxWidth(this);
                    if (editWidth > 0)
                    {
                        this.textBox.Width = editWidth;
                    }
                }
                catch (InvalidOperationException)
                {
                    // GetValue failed, can't find EditBoxWidth property
                }

                // Hidden, unlike Collapsed, keeps the text block's layout slot; focus is deferred
                // through the dispatcher so it runs after the box has been made visible.
                this.textBox.Text = this.DisplayText;
                textBox.Visibility = Visibility.Visible;
                textBlock.Visibility = Visibility.Hidden;
                this.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            this.textBox.Focus();
                        }));
            }
            else
            {
                // Focus remain at row;
                if (this.focusableParent != null)
                {
                    // Returning focus to the ancestor keeps F2 and Escape reaching
                    // focusableParent_KeyDown.
                    this.focusableParent.Focus();
                }

                if (this.textBox != null)
                {
                    // Commits whatever the box holds, so Escape must reset the text before this
                    // runs.
                    this.DisplayText = this.textBox.Text;
                    textBox.Visibility = Visibility.Hidden;
                    textBlock.Visibility = Visibility.Visible;
                    this.textBox.TextConfirmed -= this.textBox_TextConfirmed;
                }
            }
        }

        #endregion
    }
}
