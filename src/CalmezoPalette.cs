/*
 * Supplies the application's named colour and brushes by looking each one up in the current
 * Application resources the first time it is read. Every property passes its own backing field and
 * resource key to LazyLoadFromResources, which stores the found resource in that field so later
 * reads return it without another lookup.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TelteRo
{
	public static class CalmezoPalette
	{
		private static Color orangeColor;
		private static Brush orangeBrush;
		private static Brush yellowBrush;
		private static Brush blueBrush;
		private static Brush greenBrush;
		private static Brush blackBrush;
		private static Brush grayBrush;

		public static Color OrangeColor => LazyLoadFromResources(ref orangeColor, "CalmezoOrangeColor");

		public static Brush OrangeBrush => LazyLoadFromResources(ref orangeBrush, "CalmezoOrangeBrush");

		public static Brush YellowBrush => LazyLoadFromResources(ref yellowBrush, "CalmezoYellowBrush");

		public static Brush BlueBrush => LazyLoadFromResources(ref blueBrush, "CalmezoBlueBrush");

		public static Brush GreenBrush => LazyLoadFromResources(ref greenBrush, "CalmezoGreenBrush");

		public static Brush BlackBrush => LazyLoadFromResources(ref blackBrush, "CalmezoBlackBrush");

		public static Brush GrayBrush => LazyLoadFromResources(ref grayBrush, "CalmezoBrayBrush");

		private static T LazyLoadFromResources<T>(ref T field, object key)
		{
			var value = field;
			if (Check.IsNotNull(value))
				return value;

			// Resources are resolved on first read, not at type load, so Application.Current must
			// exist and hold these keys by then.
			var resource = Application.Current.FindResource(key);
			if (Check.IsNull(resource))
				throw new ArgumentException($"The resource of type '{typeof(T).Name}' with key '{key}' was not found.");

			field = value = (T)resource;
			return value;
		}
	}
}
