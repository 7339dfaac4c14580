/*
 * Reads and sets the privacy shutter of the camera built into the device lid through the
 * DirectShow IAMCameraControl interface, which it reaches through Media Foundation. The three
 * public methods all go through NativeHelper.IntegratedCameraControl. That property first asks
 * WinRT for the video capture device in the lid, then hands its id to GetCameraControl.
 * GetCameraControl builds a Media Foundation attribute store, enumerates the matching device
 * sources, activates the first one and queries it for IAMCameraControl. Every failure on that path
 * is logged and turns into null, and each public method treats null as an error or as "no
 * capability".
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

using Evritra.Voice.Common;
using Windows.Media;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
	public partial class CameraPrivacy
	{

		private const string className = "CameraPrivacy";


		//
		// Sets the camera privacy shutter up or down
		//
		// Params: true to close camera (cover lens), or false to open camera (uncover lens)
		//
		public static void SetCameraPrivacy(Boolean enable)
		{
			// If no lid camera or control was found, cameraControl is null and result becomes a
			// null int?. Null never equals 0, so that case takes the error branch and logs an
			// empty result.
			NativeHelper.IAMCameraControl cameraControl = NativeHelper.IntegratedCameraControl;
			// Flags are passed as 0, and 1 or 0 is the value written for the privacy property.
			int? result = cameraControl?.Set((int)NativeHelper.KSPROPERTY_CAMERACONTROL_PRIVACY, enable ? 1 : 0, 0);
			if (result == 0)
			{
				Logger.Instance.Info(className, "SetCameraPrivacy", "Successfully set camera privacy");
			}
			else
			{
				Logger.Instance.Error(className, "SetCameraPrivacy", $"Error setting camera privacy: {result}");
			}
		}


		//
		// Get whether privacy shutter is closed or not - note: if the camera has no privacy control, this
		// will return null. So the absence of this value is distinct from "not mute"
		//
		public static Boolean? GetCameraPrivacyStatus()
		{
			// Starts at -1 so it is not read as shut when Get is never called. The out parameter
			// only gets assigned when the control exists.
			int value = -1;
			// A missing control gives a null result, which is not 0, so the method returns null
			// and not false.
			int? result = NativeHelper.IntegratedCameraControl?.Get((int)NativeHelper.KSPROPERTY_CAMERACONTROL_PRIVACY, out value, out int flags);
			if (result != 0)
			{
                Logger.Instance.Error(className, "SetCameraPrivacy", $"Error getting camera privacy: {result}");
				return null;
			}
			else
			{
				// Only a reported value of exactly 1 counts as closed; 0 or any other value gives
				// false.
				return (value == 1);
			}
		}


		//
		// Gets whether or not the device has privacy control capability
		//
		public static bool GetCameraPrivacyCapability()
		{
			// Capability means only that reading the privacy property succeeds; the value read and
			// the flags are thrown away.
			int? result = NativeHelper.IntegratedCameraControl?.Get((int)NativeHelper.KSPROPERTY_CAMERACONTROL_PRIVACY, out int minValue, out int flags);
			return result == 0;
		}



		private partial class NativeHelper
		{

			private static readonly string className = "CameraPrivacy.NativeHelper";

			/// <summary>
			/// Property id given to IAMCameraControl.Get and Set to pick the privacy control.
			/// </summary>
			public const int KSPROPERTY_CAMERACONTROL_PRIVACY = 0x00000008;
			private const string IID_IAMCameraControl = "c6e13370-30ac-11d0-a18c-00a0c9118956";
			private const string IID_IMFMediaSource = "279a808d-aec7-40c8-9c6b-a6b492c78a66";
			private const string IID_IMFAttributes = "2cd2d921-c447-44a7-a13c-4adabfc247e3";
			private const string IID_IMFActivate = "7FEE9E9A-4A89-47a6-899C-B6A53A70FB67";
			/// <summary>
			/// Static and not readonly, since GUID_IAMCameraControl is passed by ref to
			/// Marshal.QueryInterface in GetCameraControl, which needs an assignable variable.
			/// </summary>
			static Guid GUID_IAMCameraControl = new Guid("c6e13370-30ac-11d0-a18c-00a0c9118956");
			static Guid GUID_IMFMediaSource = new Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66");
			static Guid GUID_IMFAttributes = new Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3");
			static Guid GUID_IMFActivate = new Guid("7FEE9E9A-4A89-47a6-899C-B6A53A70FB67");
			static Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE = new Guid(0xC60AC5FE, 0x252A, 0x478F, 0xA0, 0xEF, 0xBC, 0x8F, 0xA5, 0xF7, 0xCA, 0xD3);
			static Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID = new Guid(0x8AC3587A, 0x4AE7, 0x42D8, 0x99, 0xE0, 0x0A, 0x60, 0x13, 0xEE, 0xF9, 0x0F);
			static Guid MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK = new Guid(0x58F0AAD8, 0x22BF, 0x4F8A, 0xBB, 0x3D, 0xD2, 0xC4, 0x97, 0x8C, 0x6E, 0x2F);
			static Guid MF_DEVSOURCE_ATTRIBUTE_FRIENDLY_NAME = new Guid(0x60D0E559, 0x52F8, 0x4FA2, 0xBB, 0xCE, 0xAC, 0xDB, 0x34, 0xA8, 0xEC, 0x01);

			/// <summary>
			/// Cache for the control found by the first successful lookup; it stays null while
			/// lookups fail.
			/// </summary>
			static IAMCameraControl _IntegratedCameraControl = null;
			public static IAMCameraControl IntegratedCameraControl
			{
				get
				{
					// The result is kept only once it is non-null. A machine with no lid camera or
					// no control repeats the whole device query and blocking wait on every access.
					if (_IntegratedCameraControl == null)
					{
						_IntegratedCameraControl = GetCameraControl(GetIntegratedCameraDeviceId());
					}
					return _IntegratedCameraControl;
				}
			}


			//
			// Gets the IAMCameraControl for a given device
			//
			public static IAMCameraControl GetCameraControl(string deviceId)
			{
				try
				{
					IntPtr pMfAttrs = IntPtr.Zero;

					// The initial size of 2 fits the two attributes set below: source type and
					// symbolic link.
					int result = MFCreateAttributes(ref pMfAttrs, 2);

					if (result != 0)
					{
						// S_OK expected
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to create attributes: {result}");
						return null;
					}

					// Wraps the raw pointer in a runtime-callable wrapper so the attribute setters
					// can be called through the IMFAttributes declaration.
					IMFAttributes pAttributes = Marshal.GetObjectForIUnknown(pMfAttrs) as IMFAttributes;

					if (pAttributes == null)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to create attributes: {result}");
						return null;
					}

					// Limits enumeration to video capture sources.
					result = pAttributes.SetGUID(MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID);

					if (result != 0)
					{
						// S_OK expected
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to set source type attribute: {result}");
						return null;
					}

					// Narrows enumeration to the single device whose id was found from the lid
					// location.
					result = pAttributes.SetString(MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK, deviceId);

					if (result != 0)
					{
						// S_OK expected
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to set source type attribute: {result}");
						return null;
					}
					uint sourceActivateLength;
					// The SizeParamIndex on the import makes the marshaller size the returned
					// array from sourceActivateLength.
					result = MFEnumDeviceSources(pAttributes, out IMFActivate[] sourceActivate, out sourceActivateLength);

					if (result != 0)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to enumerate cameras: {result}");
						return null;
					}

					if (sourceActivate == null || sourceActivate.Length == 0)
					{
						Logger.Instance.Warn(className, "GetCameraControl", "Failed to get find any camera devices...");
						return null;
					}

					// More than one match is tolerated; index 0 is used regardless.
					if (sourceActivate.Length > 1)
					{
						Logger.Instance.Warn(className, "GetCameraControl", "Too many camera devices detected! Going with first one anyway...");
					}

					// Creates the actual media source object behind the activation object, asked
					// for as IMFMediaSource.
					result = sourceActivate[0].ActivateObject(GUID_IMFMediaSource, out object mediaSource);
					if (result != 0 || mediaSource == null)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to activate camera: {result}");
						return null;
					}

					var msource = mediaSource as IMFMediaSource;
					if (msource == null)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Activated object is not right type!");
						return null;
					}

					// A raw IUnknown pointer is needed because Marshal.QueryInterface works on
					// pointers, not managed wrappers.
					IntPtr msourcePtr = Marshal.GetIUnknownForObject(msource);
					if (msourcePtr == IntPtr.Zero)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to get media source interface");
						return null;
					}

					// The camera control is a second interface on the same media source, reached
					// by querying with its IID.
					result = Marshal.QueryInterface(msourcePtr, ref GUID_IAMCameraControl, out IntPtr iamPointer);

					if (result != 0)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to get camera control interface: {result}");
						return null;
					}

					if (iamPointer == IntPtr.Zero)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to get camera control interface");
						return null;
					}

					object mmixPointer = Marshal.GetObjectForIUnknown(iamPointer);
					if (mmixPointer == null)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to get camera control object");
						return null;
					}

					IAMCameraControl cameraControl = mmixPointer as IAMCameraControl;
					if (cameraControl == null)
					{
						Logger.Instance.Error(className, "GetCameraControl", $"Unable to get camera control object");
						return null;
					}

					return cameraControl;
				}
				catch (Exception ex)
				{
					// Any exception on this path, including COM or marshalling errors, is logged
					// and ends in the null return below.
					Logger.Instance.Error(className, "GetCameraControl", $"Exception trying to get camera: " + ex.Message);
				}

				return null;
			}



			#region Native Methods

			/// <summary>
			/// Both imports load their DLL only from the System32 directory, as set by
			/// DefaultDllImportSearchPaths.
			/// </summary>
			[DllImport("Mfplat.dll", EntryPoint = "MFCreateAttributes")]
			[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
			private static extern int MFCreateAttributes(ref IntPtr pMFAttributes, uint cInitialSize);


			[DllImport("Mf.dll", EntryPoint = "MFEnumDeviceSources")]
			[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
			private static extern int MFEnumDeviceSources(IMFAttributes attributes, [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] out IMFActivate[] SourceActivate, out uint SourceActivateLength);

			/// <summary>
			/// PreserveSig on each method returns the raw HRESULT as an int instead of throwing,
			/// which is why callers compare results against 0.
			/// </summary>
			[ComImport]
			[Guid("c6e13370-30ac-11d0-a18c-00a0c9118956")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			public interface IAMCameraControl
			{
				[PreserveSig] int GetRange(int Property, out int min, out int max, out int step, out int defaultValue, out int capabilityFlags);
				[PreserveSig] int Set(int Property, int lValue, int Flags);
				[PreserveSig] int Get(int Property, out int lValue, out int Flags);
			}

			[ComImport]
			[Guid("7FEE9E9A-4A89-47a6-899C-B6A53A70FB67")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			private interface IMFActivate
			{
				/// <summary>
				/// With InterfaceIsIUnknown, methods are bound by declaration order. These
				/// placeholders fill the vtable slots ahead of GetAllocatedString, SetGUID and
				/// SetString so each real method lands on its native slot; removing or reordering
				/// any of them shifts every later call.
				/// </summary>
				[PreserveSig] void NotImp1();
				[PreserveSig] void NotImp2();
				[PreserveSig] void NotImp3();
				[PreserveSig] void NotImp4();
				[PreserveSig] void NotImp5();
				[PreserveSig] void NotImp6();
				[PreserveSig] void NotImp7();
				[PreserveSig] void NotImp8();
				[PreserveSig] void NotImp9();
				[PreserveSig] void NotImp10();
				[PreserveSig] int GetAllocatedString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out string pwszValue, int cchBufSize, out int pcchLength);
				[PreserveSig] void NotImp12();
				[PreserveSig] void NotImp13();
				[PreserveSig] void NotImp14();
				[PreserveSig] void NotImp15();
				[PreserveSig] void NotImp16();
				[PreserveSig] void NotImp17();
				[PreserveSig] void NotImp18();
				[PreserveSig] void NotImp19();
				[PreserveSig] void NotImp20();
				[PreserveSig] void NotImp21();
				[PreserveSig] int SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPStruct)] Guid guidValue);
				[PreserveSig] int SetString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPWStr)] string wszValue);
				[PreserveSig] void NotImp24();
				[PreserveSig] void NotImp25();
				[PreserveSig] void NotImp26();
				[PreserveSig] void NotImp27();
				[PreserveSig] void NotImp28();
				[PreserveSig] void NotImp29();
				[PreserveSig] void NotImp30();
				/// <summary>
				/// ActivateObject and the two methods after it follow the thirty IMFAttributes
				/// slots, since IMFActivate inherits that interface.
				/// </summary>
				[PreserveSig] int ActivateObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
				[PreserveSig] int ShutdownObject();
				[PreserveSig] int DetachObject();
			}

			[ComImport]
			[Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			public interface IMFAttributes
			{
				/// <summary>
				/// The same slot layout as IMFActivate's first thirty entries, so an attribute
				/// store created by MFCreateAttributes can be driven by position.
				/// </summary>
				[PreserveSig] void NotImp1();
				[PreserveSig] void NotImp2();
				[PreserveSig] void NotImp3();
				[PreserveSig] void NotImp4();
				[PreserveSig] void NotImp5();
				[PreserveSig] void NotImp6();
				[PreserveSig] void NotImp7();
				[PreserveSig] void NotImp8();
				[PreserveSig] void NotImp9();
				[PreserveSig] void NotImp10();
				[PreserveSig] int GetAllocatedString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, out string pwszValue, int cchBufSize, out int pcchLength);
				[PreserveSig] void NotImp12();
				[PreserveSig] void NotImp13();
				[PreserveSig] void NotImp14();
				[PreserveSig] void NotImp15();
				[PreserveSig] void NotImp16();
				[PreserveSig] void NotImp17();
				[PreserveSig] void NotImp18();
				[PreserveSig] void NotImp19();
				[PreserveSig] void NotImp20();
				[PreserveSig] void NotImp21();
				[PreserveSig] int SetGUID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPStruct)] Guid guidValue);
				[PreserveSig] int SetString([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidKey, [In, MarshalAs(UnmanagedType.LPWStr)] string wszValue);
				[PreserveSig] void NotImp24();
				[PreserveSig] void NotImp25();
				[PreserveSig] void NotImp26();
				[PreserveSig] void NotImp27();
				[PreserveSig] void NotImp28();
				[PreserveSig] void NotImp29();
				[PreserveSig] void NotImp30();
			}


			//
			// Gets the id of the video capture device located in the lid
			//
			private static string GetIntegratedCameraDeviceId()
			{
				// The asynchronous device query runs on a pool thread and is waited on
				// synchronously, so this method blocks until enumeration ends.
				var t = Task.Run(async () =>
				{
					return await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
				});
				t.Wait();

				// Devices without enclosure information are skipped. If no capture device reports
				// InLid, the id is null, and GetCameraControl then receives that null as the
				// symbolic link.
				var device = (from d in t.Result where d.EnclosureLocation != null && d.EnclosureLocation.InLid select d).FirstOrDefault();
				return device?.Id;
			}

			#endregion
		}



	}
}
