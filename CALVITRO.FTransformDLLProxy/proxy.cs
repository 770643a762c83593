/*
 * Exposes a native library's one- and two-dimensional direct and inverse transforms, plus an
 * in-place image filter, as static methods over double and byte arrays. AccessManager finds the
 * library file and appends its folder to the process PATH, so the loader can find it by bare name;
 * run it before the first call into Proxy, which loads the library. FTransformDouble sizes the
 * output arrays, passes each array's first element by reference with its length, and turns the
 * native status into an exception. FTransformByte widens bytes to doubles, makes the same calls
 * and narrows the results back.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace CALVITRO.FTransformDLLProxy
{

	public class AccessManager
	{
	
		/// <summary>
		/// Returns the same name the DllImport declarations load, so callers can report or look for
		/// exactly that file.
		/// </summary>
		public static string DllFileName
		{
			get	
			{
				return Proxy.DLLFILENAME;
			}
		}
	
		/// <summary>
		/// Looks first in applicationStartupPath, joined to the file name with a backslash. Only if
		/// the file is not there does it try each entry of paths in order, joined with no
		/// separator, so those entries need their own trailing backslash; the first hit wins. If
		/// nothing is found, searchPath keeps the startup path. The chosen folder is appended to
		/// PATH for this process only, and each call appends it again even if it is already
		/// present. The chosen folder is returned.
		/// </summary>
		public static string MakeDLLAccessable(string applicationStartupPath, string[] paths)
		{
			string dllFileName = Proxy.DLLFILENAME;
			string path = Environment.GetEnvironmentVariable("PATH");
			string searchPath = null;

			// First search the dll file
			searchPath = applicationStartupPath;
			if (!File.Exists(searchPath + "\\" + dllFileName))
			{
				foreach(string checkPath in paths)
				{
					if (File.Exists(checkPath + dllFileName))
					{
						searchPath = checkPath;
						break;
					}
				}	
			}	
	
			// if no file found, throw exception
			if (string.IsNullOrEmpty(searchPath))
			{
				throw new Exception("Cannot find " + dllFileName + " file!");
			}
			
			// add path to PATH variable
			if (!string.IsNullOrEmpty(path) && !path.EndsWith(";"))
				path += ";";
			path += searchPath + ";";
			Environment.SetEnvironmentVariable("PATH", path);
			return searchPath;
		}
	}


	public class FTransformDouble
	{
		const int EMPTY = 0;


		/// <summary>
		/// The output length is the native component count for this data length and spacing. An
		/// empty dataArray, or a count of zero, makes the [0] index throw IndexOutOfRangeException
		/// before any native call. The native code writes the components into componentsArray in
		/// place.
		/// </summary>
		public static double[] DirectFuzzyTransformation(double[] dataArray, int pointsPerBase) 
		{
			int result;
			int arraySize = CountNumberOfComponents(dataArray.Length, pointsPerBase);
			double[] componentsArray = new double[arraySize];
			
			result = Proxy._directFTransform(ref dataArray[0], dataArray.Length, 
				pointsPerBase, ref componentsArray[0], componentsArray.Length);
			
			Proxy.CheckForExceptions(result, "FTransformDouble.DirectFuzzyTransformation");
			return componentsArray;
		}

		/// <summary>
		/// Passes zero for n_parts and the given pointsPerBase. The flat output holds the row count
		/// times the column count from CountNumberOfComponents2D. dataArray.Length is passed
		/// alongside rows and columns; native status 3 becomes InvalidDataArraySizeException.
		/// </summary>
		public static double[] DirectFuzzyTransformation2DByPointsPerBase(double[] dataArray, 
			int rows, int columns, int pointsPerBase)
		{
			int result = 0;
			int componentsArraySize = CountNumberOfComponents2D(rows, columns, pointsPerBase);
			double[] componentsArray = new double[componentsArraySize];

			result = Proxy._directFTransform2D(
				ref dataArray[0], 
				ref componentsArray[0],
				rows, 
				columns,
				0,
				pointsPerBase,
				dataArray.Length,
				componentsArray.Length);

			Proxy.CheckForExceptions(
				result, 
				"FTransformDouble.DirectFuzzyTransformation2DByPointsPerBase");

			return componentsArray;
		}

		public static double[] DirectFuzzyTransformation2DByNumberOfComponents(double[] dataArray, 
			int rows, int columns, int numberOfComponentsPerDimension)
		{
			int result = 0;
			// This is computed before the range check below; 5 components per dimension give a
			// 25-element array.
			int componentsArraySize = (int)Math.Pow(numberOfComponentsPerDimension, 2);
			double[] componentsArray = null;
				
			if (numberOfComponentsPerDimension < 1)
			{
				throw new ArgumentException(
					"Number of components per dimension must be >= 1!", 
					"numberOfComponentsPerDimension");
			}
			
			// avarage transformation
			if (numberOfComponentsPerDimension == 1)
			{
				componentsArray = new double[1];
				double sum = 0;
				foreach (double value in dataArray)
				{
					sum += value;
				}
				componentsArray[0] = sum / dataArray.Length;
			}
			// conventional f-transformation
			else 
			{
				componentsArray = new double[componentsArraySize];
				// Swaps the roles used by the points-per-base call: n_parts is one less than the
				// component count and points_per_base is zero. For example, 5 components give
				// n_parts 4 and a 25-element output.
				result = Proxy._directFTransform2D(
							ref dataArray[0], 
							ref componentsArray[0],
							rows, 
							columns,
							numberOfComponentsPerDimension - 1,
							0,
							dataArray.Length,
							componentsArray.Length);
				
				Proxy.CheckForExceptions(
					result, 
					"FTransformDouble.DirectFuzzyTransformation2DByNumberOfComponents");
			}
			
			return componentsArray;
		}
		
		/// <summary>
		/// Evaluates the inverse at each integer from fromValue inclusive to toValue exclusive,
		/// e.g. 2 and 5 give points 2, 3 and 4 in a three-element array.
		/// </summary>
		public static double[] InverseFuzzyTransformation(double[] componentsArray, 
			int pointsPerBase, int fromValue, int toValue)
		{
			int numberOfValues = toValue - fromValue;
			double[] values;
			if (numberOfValues <= 0) throw new ArgumentException("toValue must be greater than fromValue");
			values = new double[numberOfValues];
			for (int i=0; i<numberOfValues; i++)
			{				
				values[i] = InverseFuzzyTransformation(componentsArray, pointsPerBase, i + fromValue);
			}
			return values;
		}

		/// <summary>
		/// Makes one native call per point. The native return is the value itself, not a status, so
		/// no CheckForExceptions runs here. An empty componentsArray throws at the [0] index.
		/// </summary>
		public static double InverseFuzzyTransformation(double[] componentsArray, int pointsPerBase, int value)
		{
			double result = Proxy._inverseFTransform(
				ref componentsArray[0], 
				componentsArray.Length,
				pointsPerBase,
				value);
			
			return result;
		}
		
		/// <summary>
		/// The caller chooses resultImageArraySize, and the native code fills resultImageArray in
		/// place. Zero n_parts with pointsPerBase matches
		/// DirectFuzzyTransformation2DByPointsPerBase.
		/// </summary>
		public static double[] InverseFuzzyTransformation2DByPointsPerBase(
			double[] componentsArray, 
			int resultImageArraySize,
			int rows, 
			int columns, 
			int pointsPerBase)
		{
			double[] resultImageArray = new double[resultImageArraySize];
			int result = 0;
			
			result = Proxy._inverseFTransform2D(
				ref resultImageArray[0], 
				ref componentsArray[0],
				rows,
				columns,
				0,
				pointsPerBase,
				resultImageArray.Length,
				componentsArray.Length);

			Proxy.CheckForExceptions(
				result, 
				"FTransformDouble.InverseFuzzyTransformation2DByPointsPerBase");

			return resultImageArray;
		}

		public static double[] InverseFuzzyTransformation2DByNumberOfComponents(
			double[] componentsArray, 
			int resultImageArraySize,
			int rows, 
			int columns)
		{
			double[] resultImageArray = new double[resultImageArraySize];
			int result = 0;

			// This is the counterpart of the averaging case: the single component is copied into
			// every output element without calling the native library.
			if (componentsArray.Length == 1)
			{
				for (int i = 0; i < resultImageArraySize; i++)
				{
					resultImageArray[i] = componentsArray[0];
				}
			}
			else 
			{
				// Recovers the per-dimension count from the flat square layout, e.g. 16 components
				// give 4 and n_parts 3. A length like 12 has a non-integer root and is rejected.
				double componentArraySizeRoot = Math.Sqrt(componentsArray.Length);
				if (Math.Ceiling(componentArraySizeRoot) != componentArraySizeRoot)
				{
					throw new ArgumentException("Component array size must be a square power.", "componentArray");
				}
				int numberOfComponentsPerDimention = (int)componentArraySizeRoot;
									
				result = Proxy._inverseFTransform2D(
							ref resultImageArray[0], 
							ref componentsArray[0],
							rows,
							columns,
							numberOfComponentsPerDimention - 1,
							0,
							resultImageArray.Length,
							componentsArray.Length);

				Proxy.CheckForExceptions(
					result, 
					"FTransformDouble.InverseFuzzyTransformation2DByNumberOfComponents");
			}

			return resultImageArray;
		}
		
		/// <summary>
		/// Filters dataArray in place. CheckForExceptions throws on any non-zero status, so a
		/// normal return is always 0.
		/// </summary>
		public static int ImageFTFilter(
			double[] dataArray, 
			int rows, 
			int cols, 
			int pointsPerBase)
		{
			int result = 0;

			result = Proxy._imageFTFilter(ref dataArray[0], rows, cols, pointsPerBase);
			
			Proxy.CheckForExceptions(result, "ImageFTFilter");
			
			return result;
		}

		/// <summary>
		/// Delegates to the native count for one dimension; the direct transforms use it to size
		/// their output arrays.
		/// </summary>
		public static int CountNumberOfComponents(int dataArraySize, int pointsPerBase) 
		{
			int arraySize = Proxy._computeNumberOfComponents(dataArraySize, pointsPerBase);
				
			return arraySize;
		}

		/// <summary>
		/// Counts each dimension and multiplies, e.g. 4 along rows and 6 along columns give 24
		/// components.
		/// </summary>
		public static int CountNumberOfComponents2D(int rows, int cols, int pointsPerBase) 
		{
			int n_rows = CountNumberOfComponents(rows, pointsPerBase);
			int n_cols = CountNumberOfComponents(cols, pointsPerBase);
			
			return n_rows * n_cols;
		}
	}

	/// <summary>
	/// Each transform method widens its byte input into a double copy, runs the same native call as
	/// FTransformDouble, and narrows the results with DoubleArrayToByteArray, so fractions are
	/// dropped.
	/// </summary>
	public class FTransformByte
	{
		const int EMPTY = 0;
		/// <summary>
		/// This flag is static, so it is shared by every caller and thread. When true, each
		/// transform and filter method calls GC.Collect after dropping its double temporaries.
		/// </summary>
		private static bool _ForceGarbageCollector = false;
	
		public static bool ForceGarbageCollector
		{
			get 
			{
				return _ForceGarbageCollector;
			}
			set
			{
				_ForceGarbageCollector = value;
			}
		}
		
		/// <summary>
		/// The original dataArray.Length is passed, which equals the length of the widened copy.
		/// </summary>
		public static byte[] DirectFuzzyTransformation(byte[] dataArray, int pointsPerBase) 
		{
			int result;
			int arraySize = CountNumberOfComponents(dataArray.Length, pointsPerBase);

			byte[] byteComponentsArray = null;
			double[] componentsArray = null;
			double[] doubleDataArray = ByteArrayToDoubleArray(dataArray);
			componentsArray = new double[arraySize];
			
			result = Proxy._directFTransform(
				ref doubleDataArray[0], 
				dataArray.Length,
				pointsPerBase, 
				ref componentsArray[0],
				componentsArray.Length);
			
			Proxy.CheckForExceptions(result, "FTransformByte.DirectFuzzyTransformation");
			byteComponentsArray = DoubleArrayToByteArray(componentsArray);
			
			// Clearing these locals lets the optional GC.Collect below reclaim the double
			// temporaries; the other methods here do the same.
			doubleDataArray = null;
			componentsArray = null;
			
			if (_ForceGarbageCollector)
				GC.Collect();

			return byteComponentsArray;
		}

		public static byte[] DirectFuzzyTransformation2DByPointsPerBase(
			byte[] dataArray, 
			int rows, 
			int columns, 
			int pointsPerBase)
		{
			int result = 0;
			int componentsArraySize = CountNumberOfComponents2D(rows, columns, pointsPerBase);
			byte[] byteComponentsArray = null;
			double[] componentsArray = null;
			double[] doubleDataArray = ByteArrayToDoubleArray(dataArray);
			componentsArray = new double[componentsArraySize];

			result = Proxy._directFTransform2D(
				ref doubleDataArray[0], 
				ref componentsArray[0],
				rows, 
				columns,
				0,
				pointsPerBase,
				dataArray.Length,
				componentsArray.Length);

			Proxy.CheckForExceptions(
				result, 
				"FTransformByte.DirectFuzzyTransformation2DByPointsPerBase");

			byteComponentsArray = DoubleArrayToByteArray(componentsArray);
			doubleDataArray = null;
			componentsArray = null;
			
			if (_ForceGarbageCollector)
				GC.Collect();

			return byteComponentsArray;
		}

		public static byte[] DirectFuzzyTransformation2DByNumberOfComponents(
			byte[] dataArray, 
			int rows, 
			int columns, 
			int numberOfComponentsPerDimension)
		{
			int result = 0;
			int componentsArraySize = 
				(int)Math.Pow(numberOfComponentsPerDimension, 2);
			byte[] byteComponentsArray = null;
			double[] componentsArray = null;
			double[] doubleDataArray = ByteArrayToDoubleArray(dataArray);
				
			// Here one component per dimension is rejected rather than averaged. The check runs
			// after the input has been widened, so a bad count still costs that copy.
			if (numberOfComponentsPerDimension < 2)
			{
				throw new ArgumentException(
					"Number of components per dimension must be >= 2!", 
					"numberOfComponentsPerDimension");
			}
			
			componentsArray = new double[componentsArraySize];
			
			result = Proxy._directFTransform2D(
				ref doubleDataArray[0], 
				ref componentsArray[0],
				rows, 
				columns,
				numberOfComponentsPerDimension - 1,
				0,
				dataArray.Length,
				componentsArray.Length);

			Proxy.CheckForExceptions(
				result, 
				"FTransformByte.DirectFuzzyTransformation2DByNumberOfComponents");

			byteComponentsArray = DoubleArrayToByteArray(componentsArray);
			doubleDataArray = null;
			componentsArray = null;
			
			if (_ForceGarbageCollector)
				GC.Collect();
			
			return byteComponentsArray;
		}
		
		/// <summary>
		/// Widens the components once, evaluates each point through FTransformDouble, then narrows
		/// all values together.
		/// </summary>
		public static byte[] InverseFuzzyTransformation(byte[] componentsArray, 
			int pointsPerBase, int fromValue, int toValue)
		{
			int numberOfValues = toValue - fromValue;
			double[] doubleComponentArray;
			double[] doubleValues;
			if (numberOfValues <= 0) throw new ArgumentException("toValue must be greater than fromValue");
			
			doubleComponentArray = ByteArrayToDoubleArray(componentsArray);
			doubleValues = new double[numberOfValues];
			
			for (int i=0; i<numberOfValues; i++)
			{				
				doubleValues[i] = 
					FTransformDouble.InverseFuzzyTransformation(
						doubleComponentArray, 
						pointsPerBase,
						i + fromValue);
			}
			
			byte[] byteResultImageArray = DoubleArrayToByteArray(doubleValues);
			doubleComponentArray = null;
			doubleValues = null;
			if (_ForceGarbageCollector)
				GC.Collect();

			return byteResultImageArray;
		}
		
		public static byte[] InverseFuzzyTransformation2DByPointsPerBase(
																		byte[] componentsArray, 
																		int resultImageArraySize,
																		int rows, 
																		int columns, 
																		int pointsPerBase)
		{
			double[] resultImageArray = new double[resultImageArraySize];
			int result = 0;
			double[] doubleComponentArray = ByteArrayToDoubleArray(componentsArray);
			
			result = Proxy._inverseFTransform2D(
				ref resultImageArray[0], 
				ref doubleComponentArray[0],
				rows,
				columns,
				0,
				pointsPerBase,
				resultImageArray.Length,
				componentsArray.Length);
			
			Proxy.CheckForExceptions(
				result, 
				"FTransformByte.InverseFuzzyTransformation2DByPointsPerBase");
			
			byte[] byteResultImageArray = DoubleArrayToByteArray(resultImageArray);
			resultImageArray = null;
			doubleComponentArray = null;
			
			if (_ForceGarbageCollector)
				GC.Collect();
			
			return byteResultImageArray;
		}
		
		public static byte[] InverseFuzzyTransformation2DByNumberOfComponents(
			byte[] componentsArray, 
			int resultImageArraySize,
			int rows, 
			int columns)
		{
			double[] resultImageArray = new double[resultImageArraySize];
			int result = 0;

			// Uses the same square check as the double version, but has no single-component
			// shortcut: a length of 1 passes with n_parts 0. A length of 0 also passes, then
			// throws at the [0] index.
			double componentArraySizeRoot = Math.Sqrt(componentsArray.Length);
			
			if (Math.Ceiling(componentArraySizeRoot) != componentArraySizeRoot)
			{
				throw new ArgumentException("Component array size must be a square power.", "componentArray");
			}
			int numberOfComponentsPerDimention = (int)componentArraySizeRoot;
			double[] doubleComponentArray = ByteArrayToDoubleArray(componentsArray);
			
			result = Proxy._inverseFTransform2D(
				ref resultImageArray[0], 
				ref doubleComponentArray[0],
				rows,
				columns,
				numberOfComponentsPerDimention - 1,
				0,
				resultImageArray.Length,
				componentsArray.Length);

			Proxy.CheckForExceptions(
				result, 
				"FTransformByte.InverseFuzzyTransformation2DByNumberOfComponents");

			byte[] byteResultImageArray = DoubleArrayToByteArray(resultImageArray);
			resultImageArray = null;
			doubleComponentArray = null;

			if (_ForceGarbageCollector)
				GC.Collect();
			
			return byteResultImageArray;
		}
		
		/// <summary>
		/// Runs the native filter on a double copy, then copies the narrowed result back into the
		/// caller's dataArray, so the byte input changes in place. The return is 0 whenever no
		/// exception is thrown.
		/// </summary>
		public static int ImageFTFilter(
										byte[] dataArray, 
										int rows, 
										int cols, 
										int pointsPerBase)
		{
			int result = 0;
			double[] dataArrayDouble = ByteArrayToDoubleArray(dataArray);
			
			result = Proxy._imageFTFilter(ref dataArrayDouble[0], rows, cols, pointsPerBase);
			
			Proxy.CheckForExceptions(result, "ImageFTFilter");
			
			Array.Copy(DoubleArrayToByteArray(dataArrayDouble), dataArray, dataArray.Length);
			dataArrayDouble = null;
			
			if (_ForceGarbageCollector)
				GC.Collect();
			
			return result;
		}

		public static int CountNumberOfComponents(int dataArraySize, int pointsPerBase) 
		{
			int arraySize = Proxy._computeNumberOfComponents(dataArraySize, pointsPerBase);
				
			return arraySize;
		}

		public static int CountNumberOfComponents2D(int rows, int cols, int pointsPerBase) 
		{
			int n_rows = CountNumberOfComponents(rows, pointsPerBase);
			int n_cols = CountNumberOfComponents(cols, pointsPerBase);
			
			return n_rows * n_cols;
		}

		/// <summary>
		/// The cast through int truncates toward zero, e.g. 12.9 becomes 12. In an unchecked
		/// context, values outside 0..255 keep only their low eight bits, so 300 becomes 44 and -1
		/// becomes 255.
		/// </summary>
		private static byte[] DoubleArrayToByteArray(double[] source)
		{
			byte[] result = new byte[source.Length];
			for (int i=0; i<source.Length; i++)
				result[i] = (byte)(int)source[i];
			return result;
		}

		private static double[] ByteArrayToDoubleArray(byte[] source)
		{
			double[] result = new double[source.Length];
			for (int i=0; i<source.Length; i++)
				result[i] = source[i];
			return result;
		}		
	}

	/// <summary>
	/// Declares the native entry points by exported symbol name and maps their integer status codes
	/// to exceptions. Each ref double parameter receives the address of an array's first element,
	/// with a length, or row and column counts, passed beside it.
	/// </summary>
	class Proxy
	{
		/// <summary>
		/// Both the DllImport attributes and AccessManager use this name, so the file that is
		/// searched for and the file that is loaded match.
		/// </summary>
		internal const string DLLFILENAME = "f_transform.dll";

		[DllImport(DLLFILENAME, EntryPoint = "_Z16directFTransformPdiiS_i")]
		internal static extern int _directFTransform(ref double data_array, 
													int size_of_data_array,
													int points_per_base, 
													ref double components_array,
													int size_of_components_array);

		[DllImport(DLLFILENAME, EntryPoint = "_Z17inverseFTransformPdiid")]
		internal static extern double _inverseFTransform(ref double components_array, 
														int number_of_components,
														int points_per_base, 
														double x);

		[DllImport(DLLFILENAME, EntryPoint = "_Z13imageFTFilterPdiii")]
		internal static extern int _imageFTFilter(ref double data_array, 
												int n_rows, 
												int n_cols, 
												int points_per_base);

		/// <summary>
		/// n_parts and points_per_base choose how the grid is divided; the wrappers set at least
		/// one of them to zero.
		/// </summary>
		[DllImport(DLLFILENAME, EntryPoint = "_Z18directFTransform2DPdS_iiiiii")]
		internal static extern int _directFTransform2D(
													ref double data_array, 
													ref double components_array,
													int n_rows, 
													int n_cols, 
													int n_parts,
													int points_per_base, 
													int size_of_data_array, 
													int size_of_component_array);

		[DllImport(DLLFILENAME, EntryPoint = "_Z19inverseFTransform2DPdS_iiiiii")]
		internal static extern int _inverseFTransform2D(
													ref double data_array, 
													ref double components_array,
													int n_rows, 
													int n_cols,
													int n_parts,
													int points_per_base, 
													int size_of_data_array, 
													int size_of_component_array);

		[DllImport(DLLFILENAME, EntryPoint = "_Z22computeNumOfComponentsii")]
		internal static extern int _computeNumberOfComponents(int size_of_array, 
															int points_per_base);

		/// <summary>
		/// Gives the two-dimensional count as the product of the per-dimension counts, the same
		/// result as CountNumberOfComponents2D in the wrapper classes.
		/// </summary>
		internal static int _computeNumberOfComponents(int rows, int cols, int pointsPerBase)
		{
			int n_rows = _computeNumberOfComponents(rows, pointsPerBase);
			int n_cols = _computeNumberOfComponents(cols, pointsPerBase);
			
			return n_rows * n_cols;
		}
		
		/// <summary>
		/// Status 0 returns normally. 1, 2 and 3 map to the component-size, argument and data-size
		/// exceptions, and any other value, negatives included, becomes UnknownErrorException.
		/// methodName ends up in the message.
		/// </summary>
		internal static void CheckForExceptions(int errorCode, string methodName)
		{
			switch(errorCode)
			{
				case 0:
					break;
				case 1:
					throw new InvalidComponentArraySizeException(methodName);
				case 2:
					throw new InvalidArgumentsException(methodName);
				case 3:
					throw new InvalidDataArraySizeException(methodName);
				default:
					throw new UnknownErrorException(methodName);
			}
		}


		/// <summary>
		/// The message is the fixed text followed by the method name, e.g. "Unknown internal error.
		/// Error raised in method &gt;&gt;ImageFTFilter&lt;&lt;."
		/// </summary>
		public abstract class FTransformException : System.Exception
		{
			public FTransformException(string errorMessage, string methodName) 
				: base(errorMessage + " Error raised in method >>" + 
				methodName + "<<.")
			{}
		}

		public class InvalidArgumentsException : FTransformException
		{
			public InvalidArgumentsException(string methodName) : 
			base("Invalid argument(s) passed for transformation.", methodName){}
		}

		public class InvalidComponentArraySizeException : FTransformException
		{
			public InvalidComponentArraySizeException(string methodName) : 
			base("Invalid size of component array passed for transformation.", methodName){}
		}

		public class InvalidDataArraySizeException : FTransformException
		{
			public InvalidDataArraySizeException(string methodName) : 
				base("Invalid size of data array passed for transformation.", methodName){}
		}

		public class UnknownErrorException : FTransformException
		{
			public UnknownErrorException(string methodName) : 
				base("Unknown internal error.", methodName){}
		}
	}
}
