/*
 * Defines two inheritable attached properties, a text Style and an IsStackView flag. A value set
 * on a container flows down to descendant elements unless one of them sets its own. The static Get
 * and Set pairs are the accessors XAML uses for these properties, and each throws
 * ArgumentNullException on a null target.
 */
using System;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
	public static class FaceStackViewHelper
	{
		/// <summary>
		/// No default is given, so the value reads null wherever no ancestor sets it.
		/// </summary>
		public static readonly DependencyProperty StackViewTextStyleProperty =
			DependencyProperty.RegisterAttached(
				"StackViewTextStyle",
				typeof(Style),
				typeof(FaceStackViewHelper),
				new FrameworkPropertyMetadata
				{
					Inherits = true
				});

		public static Style GetStackViewTextStyle(DependencyObject target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			return (Style)target.GetValue(StackViewTextStyleProperty);
		}

		public static void SetStackViewTextStyle(DependencyObject target, Style value)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			target.SetValue(StackViewTextStyleProperty, value);
		}
        /// <summary>
        /// Defaults to false wherever no ancestor sets it.
        /// </summary>
        public static readonly DependencyProperty IsStackViewProperty =
            DependencyProperty.RegisterAttached(
                "IsStackView",
                typeof(bool),
                typeof(FaceStackViewHelper),
                new FrameworkPropertyMetadata(false)
                {
                    Inherits = true,
                });

        public static bool GetIsStackView(DependencyObject target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            return (bool)target.GetValue(IsStackViewProperty);
        }

        public static void SetIsStackView(DependencyObject target, bool value)
        {
            if (target == null)
                throw new ArgumentNullException("target");
            target.SetValue(IsStackViewProperty, value);
        }
    }
}
