using System.IO;
using LordaRio.ServiceClasses;
using LordaRio.UI.Common;

namespace belrara
{
	/// <summary>
	/// The installed product as the older windows see it: its resources, paths and log, read through
	/// ProductManager and Logger.
	/// </summary>
	public class Installation
	{
		public enum LogType
		{
			info,
			error,
			warning
		}

		/// <summary>
		/// Loads the product of the program at exePath unless the program has loaded it already; the
		/// data browser (dataBrowser true) always works as the product "pelnerix".
		/// </summary>
		public Installation(string exePath, bool dataBrowser)
		{
			if (!XmlManager.IsInitialized)
			{
				ProductManager.ReturnMainForm = dataBrowser;
				XmlManager.Initialize(exePath);
			}
		}

		#region Product

		/// <summary>
		/// The language of the texts, and the one before the last switch: the product's texts are English.
		/// </summary>
		public static string CurrentLanguage { get; set; } = "en";

		public static string PreviousLanguage { get; set; } = "en";

		public string CurrentProduct
		{
			get { return ProductManager.InternalProductHandle; }
		}

		public ORProduct CurrentORProduct
		{
			get { return new ORProduct(CurrentProduct); }
		}

		/// <summary>
		/// True when the product is installed as a part of a suite of products.
		/// </summary>
		public bool IsSuite
		{
			get { return ProductManager.CheckBooleanResource("Options/IsSuite"); }
		}

		public string ProductPath(string product)
		{
			return ProductManager.ProductPath(product);
		}

		public void LoadXmlUserDocuments()
		{
			ProductManager.LoadXmlDocuments();
		}

		/// <summary>
		/// The resource at xpath, or defaultValue when there is none.
		/// </summary>
		public string Resource(string xpath, string defaultValue)
		{
			return ProductManager.ReadResourceDefault(xpath, defaultValue);
		}

		/// <summary>
		/// The name with each character the file system refuses in a file name replaced by "_".
		/// </summary>
		public static string GetValidateFileName(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return name;
		}

		#endregion

		#region Log

		/// <summary>
		/// Opens the product's log and writes where it is.
		/// </summary>
		public void SetLogPath()
		{
			Log(LogType.info, "[Installation]Log folder: " + ProductManager.GetLogFolder());
		}

		public void Log(LogType type, string text)
		{
			Logger.Log(type == LogType.error ? LordaRio.ServiceClasses.LogType.Error
				: type == LogType.warning ? LordaRio.ServiceClasses.LogType.Warning : LordaRio.ServiceClasses.LogType.Info, text);
		}

		#endregion
	}
}
