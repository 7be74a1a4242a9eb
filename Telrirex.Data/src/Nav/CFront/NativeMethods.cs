/*
 * Exposes the C functions exported by a native database client library, loaded at run time from a
 * chosen directory, as static C# methods. LoadCFrontLibrary picks one of two DLL files by driver
 * type and stores the module handle in DllHandle. Every wrapper then calls DllImportDelegate,
 * which looks up an export by name with GetProcAddress, turns the address into a cdecl delegate
 * and invokes it at once. Each export has a Native and an SQL wrapper with identical signatures,
 * and both reach whichever DLL is currently loaded, because the suffix selects only a delegate
 * type. FreeLibrary releases the module and resets the handle, after which every wrapper throws
 * until a new load succeeds.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Telrirex.Data.Properties;

namespace Telrirex.Data.Nav.CFront;

internal class NativeMethods
{
    /// <summary>
    /// Returns the Win32 BOOL result marshalled to a managed bool. The parameterless FreeLibrary
    /// further down calls this overload and does not read that result, so a failed release is not
    /// visible to its callers.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
    internal static extern bool FreeLibrary(IntPtr handle);

    /// <summary>
    /// GetProcAddress exists only as an ANSI export. ExactSpelling stops the runtime from probing
    /// for A or W suffixed names, and CharSet.Ansi marshals functionName as a single-byte,
    /// null-terminated copy. The function returns IntPtr.Zero when the name is not exported, and
    /// DllImportDelegate passes that value straight on to Marshal.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
    internal static extern IntPtr GetProcAddress(IntPtr handle, string functionName);

    /// <summary>
    /// With the default character set and ExactSpelling off, the runtime binds this to the ANSI
    /// LoadLibraryA export, so fileName is converted to the system ANSI code page. SetLastError
    /// lets LoadCFrontLibrary turn a zero handle into an exception through
    /// Marshal.GetHRForLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
    internal static extern IntPtr LoadLibrary(string fileName);

    /// <summary>
    /// Module handle of the loaded library, shared by every wrapper in the class. It is IntPtr.Zero
    /// before LoadCFrontLibrary succeeds and again after FreeLibrary. DllImportDelegate refuses to
    /// resolve any export while it is zero, and only members of this class can set it.
    /// </summary>
    internal static IntPtr DllHandle { get; private set; } = IntPtr.Zero;

    /// <summary>
    /// The private constructor prevents instances; every member of the class is static.
    /// </summary>
    private NativeMethods() { }

    /// <summary>
    /// Pattern used for every export below: a private cdecl delegate type describes the C
    /// signature, and an internal static wrapper resolves the export by name and calls it once. The
    /// Native and SQL delegate types of a pair have the same shape and resolve the same export
    /// name. The library that answers is the one LoadCFrontLibrary loaded, not the suffix.
    /// Parameter types must match the C prototype exactly, because nothing checks them when the
    /// address is cast to the delegate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AWTNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AWTSQLDelegate();
    /// <summary>
    /// Resolves DBL_AWT on every call. DllImportDelegate runs GetProcAddress and builds a fresh
    /// delegate, which is invoked with no arguments and returns nothing. No delegate is cached
    /// between calls, so the lookup cost is paid each time.
    /// </summary>
    internal static void AWTNative()
    {
        DllImportDelegate<AWTNativeDelegate>("DBL_AWT")();
    }
    /// <summary>
    /// Calls the same export as AWTNative; only the delegate type differs, so with one library
    /// loaded both wrappers reach the same function.
    /// </summary>
    internal static void AWTSQL()
    {
        DllImportDelegate<AWTSQLDelegate>("DBL_AWT")();
    }

    /// <summary>
    /// The int[] arguments are blittable arrays, so the marshaller pins them for the call and
    /// passes a pointer to element zero. No length is passed, so the managed Length of key and
    /// sumIndexFields is not visible to the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddKeyNativeDelegate(int tableHandle, int[] key, int[] sumIndexFields);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddKeySQLDelegate(int tableHandle, int[] key, int[] sumIndexFields);
    /// <summary>
    /// Forwards tableHandle and both arrays unchanged to DBL_AddKey. A null array reaches the
    /// export as a null pointer, and the wrapper adds no check.
    /// </summary>
    internal static void AddKeyNative(int tableHandle, int[] key, int[] sumIndexFields)
    {
        DllImportDelegate<AddKeyNativeDelegate>("DBL_AddKey")(tableHandle, key, sumIndexFields);
    }
    internal static void AddKeySQL(int tableHandle, int[] key, int[] sumIndexFields)
    {
        DllImportDelegate<AddKeySQLDelegate>("DBL_AddKey")(tableHandle, key, sumIndexFields);
    }

    /// <summary>
    /// fieldNameByteArray and optionStringByteArray cross as raw pointers, so the caller has
    /// already chosen their encoding and any terminator; the marshaller adds none. The enums travel
    /// as their underlying integer values and fieldLength as a 16-bit value, so a length above
    /// 32767 cannot be expressed through this signature.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddTableFieldNativeDelegate(int tableHandle, int fieldNo, byte[] fieldNameByteArray, NavisionFieldType fieldType, short fieldLength, byte[] optionStringByteArray, NavisionFieldClass fieldClass);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddTableFieldSQLDelegate(int tableHandle, int fieldNo, byte[] fieldNameByteArray, NavisionFieldType fieldType, short fieldLength, byte[] optionStringByteArray, NavisionFieldClass fieldClass);
    /// <summary>
    /// Declares fieldLength as Int16 where the delegate says short. Both name the same 16-bit type,
    /// so no conversion happens between the wrapper and the delegate.
    /// </summary>
    internal static void AddTableFieldNative(int tableHandle, int fieldNo, byte[] fieldNameByteArray, NavisionFieldType fieldType, Int16 fieldLength, byte[] optionStringByteArray, NavisionFieldClass fieldClass)
    {
        DllImportDelegate<AddTableFieldNativeDelegate>("DBL_AddTableField")(tableHandle, fieldNo, fieldNameByteArray, fieldType, fieldLength, optionStringByteArray, fieldClass);
    }
    internal static void AddTableFieldSQL(int tableHandle, int fieldNo, byte[] fieldNameByteArray, NavisionFieldType fieldType, Int16 fieldLength, byte[] optionStringByteArray, NavisionFieldClass fieldClass)
    {
        DllImportDelegate<AddTableFieldSQLDelegate>("DBL_AddTableField")(tableHandle, fieldNo, fieldNameByteArray, fieldType, fieldLength, optionStringByteArray, fieldClass);
    }

    /// <summary>
    /// Returns a plain int from the export. The wrapper performs no validation, so whatever value
    /// the native side uses to report a problem reaches the caller unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int AllocRecNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int AllocRecSQLDelegate(int tableHandle);
    /// <summary>
    /// Passes tableHandle through and returns the resulting int as received; the record functions
    /// below take their record handle in this same int form.
    /// </summary>
    internal static int AllocRecNative(int tableHandle)
    {
        return DllImportDelegate<AllocRecNativeDelegate>("DBL_AllocRec")(tableHandle);
    }
    internal static int AllocRecSQL(int tableHandle)
    {
        return DllImportDelegate<AllocRecSQLDelegate>("DBL_AllocRec")(tableHandle);
    }

    /// <summary>
    /// The NavisionAllowedError value is passed by value as its underlying integer. There is no
    /// range check here, so a cast number that names no enum member still reaches the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AllowNativeDelegate(NavisionAllowedError errorCode);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AllowSQLDelegate(NavisionAllowedError errorCode);
    internal static void AllowNative(NavisionAllowedError errorCode)
    {
        DllImportDelegate<AllowNativeDelegate>("DBL_Allow")(errorCode);
    }
    internal static void AllowSQL(NavisionAllowedError errorCode)
    {
        DllImportDelegate<AllowSQLDelegate>("DBL_Allow")(errorCode);
    }

    /// <summary>
    /// Buffer-out shape used by the *_2_Str pairs: a caller-supplied byte array, its size as Int16,
    /// and a pointer to the source value. Because the array is pinned and passed by address, any
    /// bytes the export writes appear directly in the caller's array. The size argument is the only
    /// bound the export receives, so it must not exceed the array's Length. Int16 caps it at 32767;
    /// for example, casting a 40000-byte length to Int16 gives -25536.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Alpha_2_StrNativeDelegate(byte[] alphaByteArray, Int16 alphaByteArraySize, IntPtr alphaPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Alpha_2_StrSQLDelegate(byte[] alphaByteArray, Int16 alphaByteArraySize, IntPtr alphaPointer);
    /// <summary>
    /// Forwards alphaByteArray, its declared size and alphaPointer in that order. The pointer is
    /// passed through untouched, so it must still refer to live native memory when the call runs.
    /// </summary>
    internal static void Alpha_2_StrNative(byte[] alphaByteArray, Int16 alphaByteArraySize, IntPtr alphaPointer)
    {
        DllImportDelegate<Alpha_2_StrNativeDelegate>("DBL_Alpha_2_Str")(alphaByteArray, alphaByteArraySize, alphaPointer);
    }
    internal static void Alpha_2_StrSQL(byte[] alphaByteArray, Int16 alphaByteArraySize, IntPtr alphaPointer)
    {
        DllImportDelegate<Alpha_2_StrSQLDelegate>("DBL_Alpha_2_Str")(alphaByteArray, alphaByteArraySize, alphaPointer);
    }

    /// <summary>
    /// The Ansi/OEM buffer converters take a source array, a destination array and the destination
    /// size as an int rather than Int16, so these pairs can describe buffers larger than 32767
    /// bytes. The source array has no length argument of its own.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Ansi2OEMBuffNativeDelegate(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Ansi2OEMBuffSQLDelegate(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray);
    /// <summary>
    /// Passes sizeDestinationByteArray exactly as given; nothing compares it with
    /// destinationByteArray.Length before the call.
    /// </summary>
    internal static void Ansi2OEMBuffNative(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray)
    {
        DllImportDelegate<Ansi2OEMBuffNativeDelegate>("DBL_Ansi2OemBuff")(sourceByteArray, destinationByteArray, sizeDestinationByteArray);
    }
    internal static void Ansi2OEMBuffSQL(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray)
    {
        DllImportDelegate<Ansi2OEMBuffSQLDelegate>("DBL_Ansi2OemBuff")(sourceByteArray, destinationByteArray, sizeDestinationByteArray);
    }

    /// <summary>
    /// setFieldDataByteArray and its int size describe the bytes handed to the export, with
    /// fieldType sent as the enum's underlying integer. Because the size is an int, data blocks
    /// beyond the Int16 limit of the *_2_Str buffers can be described.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AssignFieldNativeDelegate(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] setFieldDataByteArray, int setFieldDataByteArraySize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AssignFieldSQLDelegate(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] setFieldDataByteArray, int setFieldDataByteArraySize);
    /// <summary>
    /// The arguments are forwarded in declaration order: table, record, field number, type, then
    /// the data and its size.
    /// </summary>
    internal static void AssignFieldNative(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] setFieldDataByteArray, int setFieldDataByteArraySize)
    {
        DllImportDelegate<AssignFieldNativeDelegate>("DBL_AssignField")(tableHandle, recordHandle, fieldNo, fieldType, setFieldDataByteArray, setFieldDataByteArraySize);
    }
    internal static void AssignFieldSQL(int tableHandle, int recordHandle, int fieldNo, NavisionFieldType fieldType, byte[] setFieldDataByteArray, int setFieldDataByteArraySize)
    {
        DllImportDelegate<AssignFieldSQLDelegate>("DBL_AssignField")(tableHandle, recordHandle, fieldNo, fieldType, setFieldDataByteArray, setFieldDataByteArraySize);
    }

    /// <summary>
    /// bcdDouble is passed by reference, so the marshaller hands the export the address of the
    /// caller's double. Any value the export stores there is visible in the caller's variable after
    /// the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_2_DoubleNativeDelegate(ref double bcdDouble, IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_2_DoubleSQLDelegate(ref double bcdDouble, IntPtr bcdPointer);
    /// <summary>
    /// The caller's double serves as both input and output. C# requires a ref argument to be
    /// definitely assigned, so callers must initialise it before the call.
    /// </summary>
    internal static void BCD_2_DoubleNative(ref double bcdDouble, IntPtr bcdPointer)
    {
        DllImportDelegate<BCD_2_DoubleNativeDelegate>("DBL_BCD_2_Double")(ref bcdDouble, bcdPointer);
    }
    internal static void BCD_2_DoubleSQL(ref double bcdDouble, IntPtr bcdPointer)
    {
        DllImportDelegate<BCD_2_DoubleSQLDelegate>("DBL_BCD_2_Double")(ref bcdDouble, bcdPointer);
    }

    /// <summary>
    /// Takes only a pointer to the BCD value and returns a 32-bit int. The wrapper returns that int
    /// unchecked, so any out-of-range handling belongs entirely to the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_2_S32NativeDelegate(IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_2_S32SQLDelegate(IntPtr bcdPointer);
    internal static int BCD_2_S32Native(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_2_S32NativeDelegate>("DBL_BCD_2_S32")(bcdPointer);
    }
    internal static int BCD_2_S32SQL(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_2_S32SQLDelegate>("DBL_BCD_2_S32")(bcdPointer);
    }

    /// <summary>
    /// Uses the same destination-buffer shape as Alpha_2_Str: array, Int16 size, then the source
    /// pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_2_StrNativeDelegate(byte[] bcdByteArray, Int16 bcdByteArraySize, IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_2_StrSQLDelegate(byte[] bcdByteArray, Int16 bcdByteArraySize, IntPtr bcdPointer);
    internal static void BCD_2_StrNative(byte[] bcdByteArray, Int16 bcdByteArraySize, IntPtr bcdPointer)
    {
        DllImportDelegate<BCD_2_StrNativeDelegate>("DBL_BCD_2_Str")(bcdByteArray, bcdByteArraySize, bcdPointer);
    }
    internal static void BCD_2_StrSQL(byte[] bcdByteArray, Int16 bcdByteArraySize, IntPtr bcdPointer)
    {
        DllImportDelegate<BCD_2_StrSQLDelegate>("DBL_BCD_2_Str")(bcdByteArray, bcdByteArraySize, bcdPointer);
    }

    /// <summary>
    /// Works in place. The only argument is the destination pointer, so any result replaces the
    /// value it points at, and nothing is returned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_AbsNativeDelegate(IntPtr bcdPointerDestination);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_AbsSQLDelegate(IntPtr bcdPointerDestination);
    internal static void BCD_AbsNative(IntPtr bcdPointerDestination)
    {
        DllImportDelegate<BCD_AbsNativeDelegate>("DBL_BCD_Abs")(bcdPointerDestination);
    }
    internal static void BCD_AbsSQL(IntPtr bcdPointerDestination)
    {
        DllImportDelegate<BCD_AbsSQLDelegate>("DBL_BCD_Abs")(bcdPointerDestination);
    }

    /// <summary>
    /// The arithmetic pairs Add, Sub, Mul, Div and Power take a destination pointer and a second
    /// operand pointer and return an IntPtr. The wrapper returns that pointer as received, without
    /// comparing it to the destination it passed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_AddNativeDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_AddSQLDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    internal static IntPtr BCD_AddNative(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_AddNativeDelegate>("DBL_BCD_Add")(bcdPointerDestination, bcdPointerSource);
    }
    internal static IntPtr BCD_AddSQL(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_AddSQLDelegate>("DBL_BCD_Add")(bcdPointerDestination, bcdPointerSource);
    }

    /// <summary>
    /// Returns an int computed by the export from the two BCD values behind the pointers. Both
    /// pointers are forwarded in left, right order exactly as received.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_CmpNativeDelegate(IntPtr leftPointer, IntPtr rightPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_CmpSQLDelegate(IntPtr leftPointer, IntPtr rightPointer);
    internal static int BCD_CmpNative(IntPtr leftPointer, IntPtr rightPointer)
    {
        return DllImportDelegate<BCD_CmpNativeDelegate>("DBL_BCD_Cmp")(leftPointer, rightPointer);
    }
    internal static int BCD_CmpSQL(IntPtr leftPointer, IntPtr rightPointer)
    {
        return DllImportDelegate<BCD_CmpSQLDelegate>("DBL_BCD_Cmp")(leftPointer, rightPointer);
    }

    /// <summary>
    /// Uses the same two-pointer layout as BCD_Add. The wrapper does not inspect the second
    /// operand, so any special value there is handled only by the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_DivNativeDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_DivSQLDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    internal static IntPtr BCD_DivNative(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_DivNativeDelegate>("DBL_BCD_Div")(bcdPointerDestination, bcdPointerSource);
    }
    internal static IntPtr BCD_DivSQL(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_DivSQLDelegate>("DBL_BCD_Div")(bcdPointerDestination, bcdPointerSource);
    }

    /// <summary>
    /// IsNegative, IsPositive and IsZero return a uint rather than a bool, so the raw 32-bit value
    /// reaches the caller. Turning it into a truth value is left to the code that calls these
    /// wrappers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsNegativeNativeDelegate(IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsNegativeSQLDelegate(IntPtr bcdPointer);
    internal static uint BCD_IsNegativeNative(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsNegativeNativeDelegate>("DBL_BCD_IsNegative")(bcdPointer);
    }
    internal static uint BCD_IsNegativeSQL(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsNegativeSQLDelegate>("DBL_BCD_IsNegative")(bcdPointer);
    }
    /// <summary>
    /// Has the same uint-returning shape as BCD_IsNegative and is bound to DBL_BCD_IsPositive.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsPositiveNativeDelegate(IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsPositiveSQLDelegate(IntPtr bcdPointer);
    internal static uint BCD_IsPositiveNative(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsPositiveNativeDelegate>("DBL_BCD_IsPositive")(bcdPointer);
    }
    internal static uint BCD_IsPositiveSQL(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsPositiveSQLDelegate>("DBL_BCD_IsPositive")(bcdPointer);
    }

    /// <summary>
    /// Bound to DBL_BCD_IsZero; the export's uint is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsZeroNativeDelegate(IntPtr bcdPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint BCD_IsZeroSQLDelegate(IntPtr bcdPointer);
    internal static uint BCD_IsZeroNative(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsZeroNativeDelegate>("DBL_BCD_IsZero")(bcdPointer);
    }
    internal static uint BCD_IsZeroSQL(IntPtr bcdPointer)
    {
        return DllImportDelegate<BCD_IsZeroSQLDelegate>("DBL_BCD_IsZero")(bcdPointer);
    }

    /// <summary>
    /// The only BCD pair that takes the struct itself. NavisionDecimal.NavisionStructBCD is passed
    /// by ref, so the marshaller supplies its address and the export's writes come back into the
    /// caller's struct. kind is a plain int forwarded unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_MakeNativeDelegate(ref NavisionDecimal.NavisionStructBCD bcdPointerDestination, int kind);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_MakeSQLDelegate(ref NavisionDecimal.NavisionStructBCD bcdPointerDestination, int kind);
    /// <summary>
    /// The caller's struct variable receives what the export writes. Unlike the IntPtr-based BCD
    /// calls, the target lives in managed memory the caller already owns, so no separate native
    /// allocation is needed.
    /// </summary>
    internal static void BCD_MakeNative(ref NavisionDecimal.NavisionStructBCD bcdPointerDestination, int kind)
    {
        DllImportDelegate<BCD_MakeNativeDelegate>("DBL_BCD_Make")(ref bcdPointerDestination, kind);
    }
    internal static void BCD_MakeSQL(ref NavisionDecimal.NavisionStructBCD bcdPointerDestination, int kind)
    {
        DllImportDelegate<BCD_MakeSQLDelegate>("DBL_BCD_Make")(ref bcdPointerDestination, kind);
    }

    /// <summary>
    /// Mul uses the same destination-plus-operand layout and IntPtr return as BCD_Add.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_MulNativeDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_MulSQLDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    internal static IntPtr BCD_MulNative(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_MulNativeDelegate>("DBL_BCD_Mul")(bcdPointerDestination, bcdPointerSource);
    }
    internal static IntPtr BCD_MulSQL(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_MulSQLDelegate>("DBL_BCD_Mul")(bcdPointerDestination, bcdPointerSource);
    }

    /// <summary>
    /// The second operand arrives as a pointer, powerPointer, rather than as a numeric argument.
    /// The returned IntPtr is passed back without inspection.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_PowerNativeDelegate(IntPtr bcdPointerDestination, IntPtr powerPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_PowerSQLDelegate(IntPtr bcdPointerDestination, IntPtr powerPointer);
    internal static IntPtr BCD_PowerNative(IntPtr bcdPointerDestination, IntPtr powerPointer)
    {
        return DllImportDelegate<BCD_PowerNativeDelegate>("DBL_BCD_Power")(bcdPointerDestination, powerPointer);
    }
    internal static IntPtr BCD_PowerSQL(IntPtr bcdPointerDestination, IntPtr powerPointer)
    {
        return DllImportDelegate<BCD_PowerSQLDelegate>("DBL_BCD_Power")(bcdPointerDestination, powerPointer);
    }

    /// <summary>
    /// The managed name says Reverse, but the export resolved is DBL_BCD_Neg. When matching these
    /// wrappers against the native library, search for the export string, not the method name.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_ReverseNativeDelegate(IntPtr bcdPointerDestination);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_ReverseSQLDelegate(IntPtr bcdPointerDestination);
    internal static void BCD_ReverseNative(IntPtr bcdPointerDestination)
    {
        DllImportDelegate<BCD_ReverseNativeDelegate>("DBL_BCD_Neg")(bcdPointerDestination);
    }
    internal static void BCD_ReverseSQL(IntPtr bcdPointerDestination)
    {
        DllImportDelegate<BCD_ReverseSQLDelegate>("DBL_BCD_Neg")(bcdPointerDestination);
    }

    /// <summary>
    /// roundToDigits is a plain int passed by value. The value behind bcdPointerDestination is the
    /// only thing the call can change, and nothing is returned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_RoundNativeDelegate(IntPtr bcdPointerDestination, int roundToDigits);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_RoundSQLDelegate(IntPtr bcdPointerDestination, int roundToDigits);
    internal static void BCD_RoundNative(IntPtr bcdPointerDestination, int roundToDigits)
    {
        DllImportDelegate<BCD_RoundNativeDelegate>("DBL_BCD_Round")(bcdPointerDestination, roundToDigits);
    }
    internal static void BCD_RoundSQL(IntPtr bcdPointerDestination, int roundToDigits)
    {
        DllImportDelegate<BCD_RoundSQLDelegate>("DBL_BCD_Round")(bcdPointerDestination, roundToDigits);
    }

    /// <summary>
    /// Takes a rounding unit as a second pointer plus an int howToRound. The wrapper forwards
    /// howToRound unchanged, so the values it accepts are whatever the export defines.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_RoundUnitNativeDelegate(IntPtr bcdPointerDestination, IntPtr roundUnitPointer, int howToRound);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_RoundUnitSQLDelegate(IntPtr bcdPointerDestination, IntPtr roundUnitPointer, int howToRound);
    internal static void BCD_RoundUnitNative(IntPtr bcdPointerDestination, IntPtr roundUnitPointer, int howToRound)
    {
        DllImportDelegate<BCD_RoundUnitNativeDelegate>("DBL_BCD_RoundUnit")(bcdPointerDestination, roundUnitPointer, howToRound);
    }
    internal static void BCD_RoundUnitSQL(IntPtr bcdPointerDestination, IntPtr roundUnitPointer, int howToRound)
    {
        DllImportDelegate<BCD_RoundUnitSQLDelegate>("DBL_BCD_RoundUnit")(bcdPointerDestination, roundUnitPointer, howToRound);
    }

    /// <summary>
    /// Reads a single BCD operand and returns an int; this signature writes nothing back through
    /// the pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_SgnNativeDelegate(IntPtr bcdPointerSource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int BCD_SgnSQLDelegate(IntPtr bcdPointerSource);
    internal static int BCD_SgnNative(IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_SgnNativeDelegate>("DBL_BCD_Sgn")(bcdPointerSource);
    }
    internal static int BCD_SgnSQL(IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_SgnSQLDelegate>("DBL_BCD_Sgn")(bcdPointerSource);
    }

    /// <summary>
    /// Sub mirrors Add: the destination pointer comes first and the source operand second, and the
    /// IntPtr result is returned untouched.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_SubNativeDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr BCD_SubSQLDelegate(IntPtr bcdPointerDestination, IntPtr bcdPointerSource);
    internal static IntPtr BCD_SubNative(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_SubNativeDelegate>("DBL_BCD_Sub")(bcdPointerDestination, bcdPointerSource);
    }
    internal static IntPtr BCD_SubSQL(IntPtr bcdPointerDestination, IntPtr bcdPointerSource)
    {
        return DllImportDelegate<BCD_SubSQLDelegate>("DBL_BCD_Sub")(bcdPointerDestination, bcdPointerSource);
    }

    /// <summary>
    /// truncateToDigits is forwarded the same way roundToDigits is in BCD_Round, and the target is
    /// modified in place.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_TruncNativeDelegate(IntPtr bcdPointerDestination, int truncateToDigits);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BCD_TruncSQLDelegate(IntPtr bcdPointerDestination, int truncateToDigits);
    internal static void BCD_TruncNative(IntPtr bcdPointerDestination, int truncateToDigits)
    {
        DllImportDelegate<BCD_TruncNativeDelegate>("DBL_BCD_Trunc")(bcdPointerDestination, truncateToDigits);
    }
    internal static void BCD_TruncSQL(IntPtr bcdPointerDestination, int truncateToDigits)
    {
        DllImportDelegate<BCD_TruncSQLDelegate>("DBL_BCD_Trunc")(bcdPointerDestination, truncateToDigits);
    }

    /// <summary>
    /// Parameterless and result-less like DBL_AWT. The wrapper adds nothing beyond resolving and
    /// invoking the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BWTNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void BWTSQLDelegate();
    internal static void BWTNative()
    {
        DllImportDelegate<BWTNativeDelegate>("DBL_BWT")();
    }
    internal static void BWTSQL()
    {
        DllImportDelegate<BWTSQLDelegate>("DBL_BWT")();
    }

    /// <summary>
    /// fieldList is a pinned int array passed as a pointer with no count, so the export receives
    /// only the address of element zero, together with the table and record handles.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CalcFieldsNativeDelegate(int tableHandle, int recordHandle, int[] fieldList);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CalcFieldsSQLDelegate(int tableHandle, int recordHandle, int[] fieldList);
    internal static void CalcFieldsNative(int tableHandle, int recordHandle, int[] fieldList)
    {
        DllImportDelegate<CalcFieldsNativeDelegate>("DBL_CalcFields")(tableHandle, recordHandle, fieldList);
    }
    internal static void CalcFieldsSQL(int tableHandle, int recordHandle, int[] fieldList)
    {
        DllImportDelegate<CalcFieldsSQLDelegate>("DBL_CalcFields")(tableHandle, recordHandle, fieldList);
    }

    /// <summary>
    /// Differs from CalcFields: the key is a single int rather than an int[], and there is no
    /// record handle argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CalcSumsNativeDelegate(int tableHandle, int key, int[] fieldList);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CalcSumsSQLDelegate(int tableHandle, int key, int[] fieldList);
    internal static void CalcSumsNative(int tableHandle, int key, int[] fieldList)
    {
        DllImportDelegate<CalcSumsNativeDelegate>("DBL_CalcSums")(tableHandle, key, fieldList);
    }
    internal static void CalcSumsSQL(int tableHandle, int key, int[] fieldList)
    {
        DllImportDelegate<CalcSumsSQLDelegate>("DBL_CalcSums")(tableHandle, key, fieldList);
    }

    /// <summary>
    /// objectNo is forwarded as a plain int. The export returns nothing, so managed code gets no
    /// status value from this call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CheckLicenseFileNativeDelegate(int objectNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CheckLicenseFileSQLDelegate(int objectNo);
    internal static void CheckLicenseFileNative(int objectNo)
    {
        DllImportDelegate<CheckLicenseFileNativeDelegate>("DBL_CheckLicenseFile")(objectNo);
    }
    internal static void CheckLicenseFileSQL(int objectNo)
    {
        DllImportDelegate<CheckLicenseFileSQLDelegate>("DBL_CheckLicenseFile")(objectNo);
    }

    /// <summary>
    /// CloseCompany, CloseDatabase and DisconnectServer take no arguments and return nothing. They
    /// can only act on state held inside the loaded library, not on anything passed from here.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseCompanyNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseCompanySQLDelegate();
    internal static void CloseCompanyNative()
    {
        DllImportDelegate<CloseCompanyNativeDelegate>("DBL_CloseCompany")();
    }
    internal static void CloseCompanySQL()
    {
        DllImportDelegate<CloseCompanySQLDelegate>("DBL_CloseCompany")();
    }

    /// <summary>
    /// Same no-argument, no-result shape as CloseCompany, bound to DBL_CloseDatabase.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseDatabaseNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseDatabaseSQLDelegate();
    internal static void CloseDatabaseNative()
    {
        DllImportDelegate<CloseDatabaseNativeDelegate>("DBL_CloseDatabase")();
    }
    internal static void CloseDatabaseSQL()
    {
        DllImportDelegate<CloseDatabaseSQLDelegate>("DBL_CloseDatabase")();
    }

    /// <summary>
    /// Takes the same int handle form that OpenTable, OpenTemporaryTable and CreateTableBegin write
    /// through their out parameter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseTableNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CloseTableSQLDelegate(int tableHandle);
    internal static void CloseTableNative(int tableHandle)
    {
        DllImportDelegate<CloseTableNativeDelegate>("DBL_CloseTable")(tableHandle);
    }
    internal static void CloseTableSQL(int tableHandle)
    {
        DllImportDelegate<CloseTableSQLDelegate>("DBL_CloseTable")(tableHandle);
    }

    /// <summary>
    /// Returns a uint computed from two record handles of one table. Arguments are ordered table,
    /// destination, source, the same order CopyRec uses.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint CmpRecNativeDelegate(int tableHandle, int destinationRecordHandle, int sourceRecordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint CmpRecSQLDelegate(int tableHandle, int destinationRecordHandle, int sourceRecordHandle);
    internal static uint CmpRecNative(int tableHandle, int destinationRecordHandle, int sourceRecordHandle)
    {
        return DllImportDelegate<CmpRecNativeDelegate>("DBL_CmpRec")(tableHandle, destinationRecordHandle, sourceRecordHandle);
    }
    internal static uint CmpRecSQL(int tableHandle, int destinationRecordHandle, int sourceRecordHandle)
    {
        return DllImportDelegate<CmpRecSQLDelegate>("DBL_CmpRec")(tableHandle, destinationRecordHandle, sourceRecordHandle);
    }

    /// <summary>
    /// Returns an IntPtr, not a string. The wrapper does no marshalling of the result, so the
    /// caller converts the pointed-to bytes itself and chooses their encoding.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr CompanyNameNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr CompanyNameSQLDelegate();
    internal static IntPtr CompanyNameNative()
    {
        return DllImportDelegate<CompanyNameNativeDelegate>("DBL_CompanyName")();
    }
    internal static IntPtr CompanyNameSQL()
    {
        return DllImportDelegate<CompanyNameSQLDelegate>("DBL_CompanyName")();
    }

    /// <summary>
    /// driverName and netType are declared string, so the delegate's default ANSI marshalling
    /// converts them to null-terminated single-byte copies. serverName, databaseName, userID and
    /// passWord are byte[] and reach the export as raw bytes with no terminator added.
    /// useCommitCache and useNTAuthentication are 32-bit unsigned values, so no bool-to-BOOL
    /// conversion is involved.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ConnectServerAndOpenDatabaseNativeDelegate(string driverName,
        byte[] serverName, string netType, byte[] databaseName, int cacheSize,
        uint useCommitCache, uint useNTAuthentication, byte[] userID, byte[] passWord);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ConnectServerAndOpenDatabaseSQLDelegate(string driverName,
        byte[] serverName, string netType, byte[] databaseName, int cacheSize,
        uint useCommitCache, uint useNTAuthentication, byte[] userID, byte[] passWord);
    /// <summary>
    /// Forwards all nine arguments in declaration order. The byte arrays are passed by address, so
    /// the export sees exactly the bytes the caller prepared.
    /// </summary>
    internal static void ConnectServerAndOpenDatabaseNative(string driverName,
        byte[] serverName, string netType, byte[] databaseName, int cacheSize,
        uint useCommitCache, uint useNTAuthentication, byte[] userID, byte[] passWord)
    {
        DllImportDelegate<ConnectServerAndOpenDatabaseNativeDelegate>("DBL_ConnectServerAndOpenDatabase")(
            driverName, serverName, netType, databaseName, cacheSize, useCommitCache, useNTAuthentication, userID,
            passWord);
    }
    /// <summary>
    /// Does the identical forwarding through the SQL-suffixed delegate type to the same export
    /// name.
    /// </summary>
    internal static void ConnectServerAndOpenDatabaseSQL(string driverName, byte[] serverName,
        string netType, byte[] databaseName, int cacheSize, uint useCommitCache,
        uint useNTAuthentication, byte[] userID, byte[] passWord)
    {
        DllImportDelegate<ConnectServerAndOpenDatabaseSQLDelegate>("DBL_ConnectServerAndOpenDatabase")(
            driverName, serverName, netType, databaseName, cacheSize, useCommitCache, useNTAuthentication, userID,
            passWord);
    }

    /// <summary>
    /// The destination record comes before the source, the same order as CmpRec and the
    /// new-before-old order of RenameRec.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CopyRecNativeDelegate(int tableHandle, int destinationRecordHandle, int sourceRecordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CopyRecSQLDelegate(int tableHandle, int destinationRecordHandle, int sourceRecordHandle);
    internal static void CopyRecNative(int tableHandle, int destinationRecordHandle, int sourceRecordHandle)
    {
        DllImportDelegate<CopyRecNativeDelegate>("DBL_CopyRec")(tableHandle, destinationRecordHandle, sourceRecordHandle);
    }
    internal static void CopyRecSQL(int tableHandle, int destinationRecordHandle, int sourceRecordHandle)
    {
        DllImportDelegate<CopyRecSQLDelegate>("DBL_CopyRec")(tableHandle, destinationRecordHandle, sourceRecordHandle);
    }

    /// <summary>
    /// tableHandle is an out parameter, so the marshaller passes the address of an int and the
    /// caller's variable receives whatever the export writes there. dataPerCompany is a uint rather
    /// than a bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CreateTableBeginNativeDelegate(out int tableHandle, int tableNo, byte[] tableNameByteArray, uint dataPerCompany);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CreateTableBeginSQLDelegate(out int tableHandle, int tableNo, byte[] tableNameByteArray, uint dataPerCompany);
    /// <summary>
    /// The handle written here is an int of the same form that AddTableField, AddKey and
    /// CreateTableEnd take as their first argument.
    /// </summary>
    internal static void CreateTableBeginNative(out int tableHandle, int tableNo, byte[] tableNameByteArray, uint dataPerCompany)
    {
        DllImportDelegate<CreateTableBeginNativeDelegate>("DBL_CreateTableBegin")(out tableHandle, tableNo, tableNameByteArray, dataPerCompany);
    }
    internal static void CreateTableBeginSQL(out int tableHandle, int tableNo, byte[] tableNameByteArray, uint dataPerCompany)
    {
        DllImportDelegate<CreateTableBeginSQLDelegate>("DBL_CreateTableBegin")(out tableHandle, tableNo, tableNameByteArray, dataPerCompany);
    }

    /// <summary>
    /// Takes the table handle and returns nothing to managed code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CreateTableEndNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CreateTableEndSQLDelegate(int tableHandle);
    internal static void CreateTableEndNative(int tableHandle)
    {
        DllImportDelegate<CreateTableEndNativeDelegate>("DBL_CreateTableEnd")(tableHandle);
    }
    internal static void CreateTableEndSQL(int tableHandle)
    {
        DllImportDelegate<CreateTableNativeDelegate>("DBL_CreateTableEnd")(tableHandle);
    }

    /// <summary>
    /// Unlike DBL_CreateTableEnd, DBL_CreateTable returns a uint, which both wrappers pass back
    /// unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint CreateTableNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint CreateTableSQLDelegate(int tableHandle);
    internal static uint CreateTableNative(int tableHandle)
    {
        return DllImportDelegate<CreateTableNativeDelegate>("DBL_CreateTable")(tableHandle);
    }
    internal static uint CreateTableSQL(int tableHandle)
    {
        return DllImportDelegate<CreateTableSQLDelegate>("DBL_CreateTable")(tableHandle);
    }

    /// <summary>
    /// Both arrays reach the export as raw pointers. Because pinned arrays are passed by address,
    /// any bytes the export writes into them change the caller's arrays in place.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CryptPasswordNativeDelegate(byte[] userID, byte[] passWord);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CryptPasswordSQLDelegate(byte[] userID, byte[] passWord);
    internal static void CryptPasswordNative(byte[] userID, byte[] passWord)
    {
        DllImportDelegate<CryptPasswordNativeDelegate>("DBL_CryptPassword")(userID, passWord);
    }
    internal static void CryptPasswordSQL(byte[] userID, byte[] passWord)
    {
        DllImportDelegate<CryptPasswordSQLDelegate>("DBL_CryptPassword")(userID, passWord);
    }

    /// <summary>
    /// Another destination-buffer pair: the array, its Int16 size, then a pointer to the date
    /// formula value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DateFormula_2_StrNativeDelegate(byte[] dateFormulaByteArray,
        Int16 dateFormulaByteArraySize, IntPtr dataFormulaPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DateFormula_2_StrSQLDelegate(byte[] dateFormulaByteArray,
        Int16 dateFormulaByteArraySize, IntPtr dataFormulaPointer);
    internal static void DateFormula_2_StrNative(byte[] dateFormulaByteArray, Int16 dateFormulaByteArraySize, IntPtr dataFormulaPointer)
    {
        DllImportDelegate<DateFormula_2_StrNativeDelegate>("DBL_DateFormula_2_Str")(dateFormulaByteArray, dateFormulaByteArraySize, dataFormulaPointer);
    }
    internal static void DateFormula_2_StrSQL(byte[] dateFormulaByteArray, Int16 dateFormulaByteArraySize, IntPtr dataFormulaPointer)
    {
        DllImportDelegate<DateFormula_2_StrSQLDelegate>("DBL_DateFormula_2_Str")(dateFormulaByteArray, dateFormulaByteArraySize, dataFormulaPointer);
    }

    /// <summary>
    /// Unlike most *_2_Str pairs, the source here is a uint passed by value rather than a pointer,
    /// so no native memory is needed for the input.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Date_2_StrNativeDelegate(byte[] dateByteArray, Int16 dateByteArraySize, uint date);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Date_2_StrSQLDelegate(byte[] dateByteArray, Int16 dateByteArraySize, uint date);
    internal static void Date_2_StrNative(byte[] dateByteArray, Int16 dateByteArraySize, uint date)
    {
        DllImportDelegate<Date_2_StrNativeDelegate>("DBL_Date_2_Str")(dateByteArray, dateByteArraySize, date);
    }
    internal static void Date_2_StrSQL(byte[] dateByteArray, Int16 dateByteArraySize, uint date)
    {
        DllImportDelegate<Date_2_StrSQLDelegate>("DBL_Date_2_Str")(dateByteArray, dateByteArraySize, date);
    }

    /// <summary>
    /// Takes four output pointers plus the date as a uint. The caller must supply writable native
    /// memory for year, month, day and closing, for example from Marshal.AllocHGlobal, and read it
    /// back through Marshal after the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Date_2_YMDNativeDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr closingPointer, uint date);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Date_2_YMDSQLDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr closingPointer, uint date);
    internal static void Date_2_YMDNative(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr closingPointer, uint date)
    {
        DllImportDelegate<Date_2_YMDNativeDelegate>("DBL_Date_2_YMD")(yearPointer, monthPointer, dayPointer, closingPointer, date);
    }
    internal static void Date_2_YMDSQL(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr closingPointer, uint date)
    {
        DllImportDelegate<Date_2_YMDSQLDelegate>("DBL_Date_2_YMD")(yearPointer, monthPointer, dayPointer, closingPointer, date);
    }

    /// <summary>
    /// Uses the destination buffer, Int16 size and source pointer layout shared with Alpha_2_Str.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_StrNativeDelegate(byte[] dateTimeByteArray, Int16 dateTimeByteArraySize, IntPtr dateTimePointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_StrSQLDelegate(byte[] dateTimeByteArray, Int16 dateTimeByteArraySize, IntPtr dateTimePointer);
    internal static void Datetime_2_StrNative(byte[] dateTimeByteArray, Int16 dateTimeByteArraySize, IntPtr dateTimePointer)
    {
        DllImportDelegate<Datetime_2_StrNativeDelegate>("DBL_Datetime_2_Str")(dateTimeByteArray, dateTimeByteArraySize, dateTimePointer);
    }
    internal static void Datetime_2_StrSQL(byte[] dateTimeByteArray, Int16 dateTimeByteArraySize, IntPtr dateTimePointer)
    {
        DllImportDelegate<Datetime_2_StrSQLDelegate>("DBL_Datetime_2_Str")(dateTimeByteArray, dateTimeByteArraySize, dateTimePointer);
    }

    /// <summary>
    /// Adds a trailing uint utcTime to the Datetime_2_Str layout; the value is forwarded unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_Str_ExNativeDelegate(byte[] dateTimeUTCByteArray, Int16 dateTimeUTCByteArraySize, IntPtr dateTimePointer, uint utcTime);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_Str_ExSQLDelegate(byte[] dateTimeUTCByteArray, Int16 dateTimeUTCByteArraySize, IntPtr dateTimePointer, uint utcTime);
    internal static void Datetime_2_Str_ExNative(byte[] dateTimeUTCByteArray, Int16 dateTimeUTCByteArraySize, IntPtr dateTimePointer, uint utcTime)
    {
        DllImportDelegate<Datetime_2_Str_ExNativeDelegate>("DBL_Datetime_2_Str_Ex")(dateTimeUTCByteArray, dateTimeUTCByteArraySize, dateTimePointer, utcTime);
    }
    internal static void Datetime_2_Str_ExSQL(byte[] dateTimeUTCByteArray, Int16 dateTimeUTCByteArraySize, IntPtr dateTimePointer, uint utcTime)
    {
        DllImportDelegate<Datetime_2_Str_ExSQLDelegate>("DBL_Datetime_2_Str_Ex")(dateTimeUTCByteArray, dateTimeUTCByteArraySize, dateTimePointer, utcTime);
    }

    /// <summary>
    /// The source datetime pointer is the last of eight pointers. The seven before it are
    /// destinations that the caller must allocate in native memory before the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_YMDHMSTNativeDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_YMDHMSTSQLDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer);
    internal static void Datetime_2_YMDHMSTNative(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer)
    {
        DllImportDelegate<Datetime_2_YMDHMSTNativeDelegate>("DBL_Datetime_2_YMDHMST")(yearPointer, monthPointer, dayPointer, hourPointer, minutePointer, secondPointer, fractionPointer, dateTimePointer);
    }
    internal static void Datetime_2_YMDHMSTSQL(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer)
    {
        DllImportDelegate<Datetime_2_YMDHMSTSQLDelegate>("DBL_Datetime_2_YMDHMST")(yearPointer, monthPointer, dayPointer, hourPointer, minutePointer, secondPointer, fractionPointer, dateTimePointer);
    }

    /// <summary>
    /// Same as Datetime_2_YMDHMST with a trailing uint utcTime.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_YMDHMST_ExNativeDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer, uint utcTime);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Datetime_2_YMDHMST_ExSQLDelegate(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer, uint utcTime);
    internal static void Datetime_2_YMDHMST_ExNative(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer, uint utcTime)
    {
        DllImportDelegate<Datetime_2_YMDHMST_ExNativeDelegate>("DBL_Datetime_2_YMDHMST_Ex")(yearPointer, monthPointer, dayPointer, hourPointer, minutePointer, secondPointer, fractionPointer, dateTimePointer, utcTime);
    }
    internal static void Datetime_2_YMDHMST_ExSQL(IntPtr yearPointer, IntPtr monthPointer, IntPtr dayPointer, IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr fractionPointer, IntPtr dateTimePointer, uint utcTime)
    {
        DllImportDelegate<Datetime_2_YMDHMST_ExSQLDelegate>("DBL_Datetime_2_YMDHMST_Ex")(yearPointer, monthPointer, dayPointer, hourPointer, minutePointer, secondPointer, fractionPointer, dateTimePointer, utcTime);
    }

    /// <summary>
    /// Returns a uint from the export that the wrapper does not interpret.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint DeleteRecNativeDelegate(int tableHandle, int recordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint DeleteRecSQLDelegate(int tableHandle, int recordHandle);
    internal static uint DeleteRecNative(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<DeleteRecNativeDelegate>("DBL_DeleteRec")(tableHandle, recordHandle);
    }
    internal static uint DeleteRecSQL(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<DeleteRecSQLDelegate>("DBL_DeleteRec")(tableHandle, recordHandle);
    }

    /// <summary>
    /// Takes only the table handle and returns nothing, unlike DeleteRec, which also takes a record
    /// handle and returns a uint.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeleteRecsNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeleteRecsSQLDelegate(int tableHandle);
    internal static void DeleteRecsNative(int tableHandle)
    {
        DllImportDelegate<DeleteRecsNativeDelegate>("DBL_DeleteRecs")(tableHandle);
    }
    internal static void DeleteRecsSQL(int tableHandle)
    {
        DllImportDelegate<DeleteRecsSQLDelegate>("DBL_DeleteRecs")(tableHandle);
    }

    /// <summary>
    /// Takes a table number rather than a handle. The int is named tableNo, the same form OpenTable
    /// receives as its second argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint DeleteTableNativeDelegate(int tableNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint DeleteTableSQLDelegate(int tableNo);
    internal static uint DeleteTableNative(int tableNo)
    {
        return DllImportDelegate<DeleteTableNativeDelegate>("DBL_DeleteTable")(tableNo);
    }
    internal static uint DeleteTableSQL(int tableNo)
    {
        return DllImportDelegate<DeleteTableSQLDelegate>("DBL_DeleteTable")(tableNo);
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DisconnectServerNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DisconnectServerSQLDelegate();
    internal static void DisconnectServerNative()
    {
        DllImportDelegate<DisconnectServerNativeDelegate>("DBL_DisconnectServer")();
    }
    internal static void DisconnectServerSQL()
    {
        DllImportDelegate<DisconnectServerSQLDelegate>("DBL_DisconnectServer")();
    }

    /// <summary>
    /// Generic resolver used by every wrapper. The class constraint only keeps the as-cast legal; a
    /// T that is not a delegate type makes Marshal throw at run time rather than fail at compile
    /// time.
    /// </summary>
    internal static T DllImportDelegate<T>(string name) where T : class
    {
        // Prevents any export from being resolved against a zero handle. It raises CFrontException
        // with the InitFailed resource text, formatted with an empty argument.
        if (DllHandle == IntPtr.Zero)
        {
            throw new CFrontException(string.Format(Resources.InitFailed, string.Empty));
        }

        // GetProcAddress returns zero for an unknown name, and
        // Marshal.GetDelegateForFunctionPointer rejects a zero pointer with ArgumentNullException,
        // so a misspelt export name fails at call time, not at load time. Each call repeats the
        // lookup and creates a new delegate object.
        return Marshal.GetDelegateForFunctionPointer(GetProcAddress(DllHandle, name), typeof(T)) as T;
    }

    /// <summary>
    /// Argument order is pointer first, then value: the BCD destination comes first and the double
    /// is passed by value. This is the reverse of BCD_2_Double, where the double is a ref and the
    /// pointer comes second.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Double_2_BCDNativeDelegate(IntPtr bcdPointer, double bcdDouble);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Double_2_BCDSQLDelegate(IntPtr bcdPointer, double bcdDouble);
    internal static void Double_2_BCDNative(IntPtr bcdPointer, double bcdDouble)
    {
        DllImportDelegate<Double_2_BCDNativeDelegate>("DBL_Double_2_BCD")(bcdPointer, bcdDouble);
    }
    internal static void Double_2_BCDSQL(IntPtr bcdPointer, double bcdDouble)
    {
        DllImportDelegate<Double_2_BCDSQLDelegate>("DBL_Double_2_BCD")(bcdPointer, bcdDouble);
    }

    /// <summary>
    /// Returns the export's int result for sourceRecord unchanged; the wrapper frees nothing.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DupRecNativeDelegate(int tableHandle, int sourceRecord);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DupRecSQLDelegate(int tableHandle, int sourceRecord);
    internal static int DupRecNative(int tableHandle, int sourceRecord)
    {
        return DllImportDelegate<DupRecNativeDelegate>("DBL_DupRec")(tableHandle, sourceRecord);
    }
    internal static int DupRecSQL(int tableHandle, int sourceRecord)
    {
        return DllImportDelegate<DupRecSQLDelegate>("DBL_DupRec")(tableHandle, sourceRecord);
    }

    /// <summary>
    /// Destination buffer, Int16 size and a pointer to the duration value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Duration_2_StrNativeDelegate(byte[] durationByteArray, Int16 durationByteArraySize, IntPtr durationPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Duration_2_StrSQLDelegate(byte[] durationByteArray, Int16 durationByteArraySize, IntPtr durationPointer);
    internal static void Duration_2_StrNative(byte[] durationByteArray, Int16 durationByteArraySize, IntPtr durationPointer)
    {
        DllImportDelegate<Duration_2_StrNativeDelegate>("DBL_Duration_2_Str")(durationByteArray, durationByteArraySize, durationPointer);
    }
    internal static void Duration_2_StrSQL(byte[] durationByteArray, Int16 durationByteArraySize, IntPtr durationPointer)
    {
        DllImportDelegate<Duration_2_StrSQLDelegate>("DBL_Duration_2_Str")(durationByteArray, durationByteArraySize, durationPointer);
    }

    /// <summary>
    /// A no-argument export like DBL_AWT and DBL_BWT.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void EWTNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void EWTSQLDelegate();
    internal static void EWTNative()
    {
        DllImportDelegate<EWTNativeDelegate>("DBL_EWT")();
    }
    internal static void EWTSQL()
    {
        DllImportDelegate<EWTSQLDelegate>("DBL_EWT")();
    }

    /// <summary>
    /// Calling this does not touch DllHandle, so the module stays loaded and the wrappers stay
    /// callable until FreeLibrary() runs.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ExitNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ExitSQLDelegate();
    internal static void ExitNative()
    {
        DllImportDelegate<ExitNativeDelegate>("DBL_Exit")();
    }
    internal static void ExitSQL()
    {
        DllImportDelegate<ExitSQLDelegate>("DBL_Exit")();
    }

    /// <summary>
    /// FieldCaption, FieldName, FieldOptionCaption and FieldOptionStr each return an IntPtr for a
    /// table handle and field number. No string is built here, so reading the text is the caller's
    /// job.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldCaptionNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldCaptionSQLDelegate(int tableHandle, int fieldNo);
    internal static IntPtr FieldCaptionNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldCaptionNativeDelegate>("DBL_FieldCaption")(tableHandle, fieldNo);
    }
    internal static IntPtr FieldCaptionSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldCaptionSQLDelegate>("DBL_FieldCaption")(tableHandle, fieldNo);
    }

    /// <summary>
    /// The export's return value is reinterpreted as NavisionFieldClass with no check that it names
    /// a defined member.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate NavisionFieldClass FieldClassNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate NavisionFieldClass FieldClassSQLDelegate(int tableHandle, int fieldNo);
    internal static NavisionFieldClass FieldClassNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldClassNativeDelegate>("DBL_FieldClass")(tableHandle, fieldNo);
    }
    internal static NavisionFieldClass FieldClassSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldClassSQLDelegate>("DBL_FieldClass")(tableHandle, fieldNo);
    }

    /// <summary>
    /// The field count comes back as a 16-bit Int16, so managed code sees it within -32768 to
    /// 32767.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 FieldCountNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 FieldCountSQLDelegate(int tableHandle);
    internal static Int16 FieldCountNative(int tableHandle)
    {
        return DllImportDelegate<FieldCountNativeDelegate>("DBL_FieldCount")(tableHandle);
    }
    internal static Int16 FieldCountSQL(int tableHandle)
    {
        return DllImportDelegate<FieldCountSQLDelegate>("DBL_FieldCount")(tableHandle);
    }

    /// <summary>
    /// The field length is also an Int16, matching the fieldLength parameter of AddTableField.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 FieldLenNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 FieldLenSQLDelegate(int tableHandle, int fieldNo);
    internal static Int16 FieldLenNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldLenNativeDelegate>("DBL_FieldLen")(tableHandle, fieldNo);
    }
    internal static Int16 FieldLenSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldLenSQLDelegate>("DBL_FieldLen")(tableHandle, fieldNo);
    }

    /// <summary>
    /// Same IntPtr-returning shape as FieldCaption, bound to DBL_FieldName.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldNameNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldNameSQLDelegate(int tableHandle, int fieldNo);
    internal static IntPtr FieldNameNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldNameNativeDelegate>("DBL_FieldName")(tableHandle, fieldNo);
    }
    internal static IntPtr FieldNameSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldNameSQLDelegate>("DBL_FieldName")(tableHandle, fieldNo);
    }

    /// <summary>
    /// The reverse lookup: a name passed as raw bytes returns an int field number. The caller
    /// supplies the encoding and any terminator.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int FieldNoNativeDelegate(int tableHandle, byte[] fieldNameByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int FieldNoSQLDelegate(int tableHandle, byte[] fieldNameByteArray);
    internal static int FieldNoNative(int tableHandle, byte[] fieldNameByteArray)
    {
        return DllImportDelegate<FieldNoNativeDelegate>("DBL_FieldNo")(tableHandle, fieldNameByteArray);
    }
    internal static int FieldNoSQL(int tableHandle, byte[] fieldNameByteArray)
    {
        return DllImportDelegate<FieldNoSQLDelegate>("DBL_FieldNo")(tableHandle, fieldNameByteArray);
    }

    /// <summary>
    /// IntPtr result for a table and field, bound to DBL_FieldOptionCaption.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldOptionCaptionNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldOptionCaptionSQLDelegate(int tableHandle, int fieldNo);
    internal static IntPtr FieldOptionCaptionNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldOptionCaptionNativeDelegate>("DBL_FieldOptionCaption")(tableHandle, fieldNo);
    }
    internal static IntPtr FieldOptionCaptionSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldOptionCaptionSQLDelegate>("DBL_FieldOptionCaption")(tableHandle, fieldNo);
    }

    /// <summary>
    /// IntPtr result for a table and field, bound to DBL_FieldOptionStr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldOptionStrNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr FieldOptionStrSQLDelegate(int tableHandle, int fieldNo);
    internal static IntPtr FieldOptionStrNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldOptionStrNativeDelegate>("DBL_FieldOptionStr")(tableHandle, fieldNo);
    }
    internal static IntPtr FieldOptionStrSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldOptionStrSQLDelegate>("DBL_FieldOptionStr")(tableHandle, fieldNo);
    }

    /// <summary>
    /// The return value is reinterpreted as NavisionFieldType, the same enum that AssignField and
    /// AddTableField send.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate NavisionFieldType FieldTypeNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate NavisionFieldType FieldTypeSQLDelegate(int tableHandle, int fieldNo);
    internal static NavisionFieldType FieldTypeNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldTypeNativeDelegate>("DBL_FieldType")(tableHandle, fieldNo);
    }
    internal static NavisionFieldType FieldTypeSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<FieldTypeSQLDelegate>("DBL_FieldType")(tableHandle, fieldNo);
    }

    /// <summary>
    /// The destination buffer and its Int16 size come first, then table, record and field identify
    /// the source. Any bytes the export writes land in the caller's pinned array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Field_2_StrNativeDelegate(byte[] fieldStringByteArray,
        Int16 fieldStringByteArraySize, int tableHandle, int recordHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Field_2_StrSQLDelegate(byte[] fieldStringByteArray,
        Int16 fieldStringByteArraySize, int tableHandle, int recordHandle, int fieldNo);
    internal static void Field_2_StrNative(byte[] fieldStringByteArray, Int16 fieldStringByteArraySize, int tableHandle, int recordHandle, int fieldNo)
    {
        DllImportDelegate<Field_2_StrNativeDelegate>("DBL_Field_2_Str")(fieldStringByteArray, fieldStringByteArraySize, tableHandle, recordHandle, fieldNo);
    }
    internal static void Field_2_StrSQL(byte[] fieldStringByteArray, Int16 fieldStringByteArraySize, int tableHandle, int recordHandle, int fieldNo)
    {
        DllImportDelegate<Field_2_StrSQLDelegate>("DBL_Field_2_Str")(fieldStringByteArray, fieldStringByteArraySize, tableHandle, recordHandle, fieldNo);
    }

    /// <summary>
    /// searchMethodByteArray is a raw byte array rather than a string, so the caller encodes it;
    /// the uint result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindRecNativeDelegate(int tableHandle, int recordHandle, byte[] searchMethodByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindRecSQLDelegate(int tableHandle, int recordHandle, byte[] searchMethodByteArray);
    internal static uint FindRecNative(int tableHandle, int recordHandle, byte[] searchMethodByteArray)
    {
        return DllImportDelegate<FindRecNativeDelegate>("DBL_FindRec")(tableHandle, recordHandle, searchMethodByteArray);
    }
    internal static uint FindRecSQL(int tableHandle, int recordHandle, byte[] searchMethodByteArray)
    {
        return DllImportDelegate<FindRecSQLDelegate>("DBL_FindRec")(tableHandle, recordHandle, searchMethodByteArray);
    }

    /// <summary>
    /// forUpdate and updateKey are uint values, not bool, so they cross as 32-bit integers with no
    /// BOOL conversion.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindSetNativeDelegate(int tableHandle, int recordHandle, uint forUpdate, uint updateKey);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindSetSQLDelegate(int tableHandle, int recordHandle, uint forUpdate, uint updateKey);
    internal static uint FindSetNative(int tableHandle, int recordHandle, uint forUpdate, uint updateKey)
    {
        return DllImportDelegate<FindSetNativeDelegate>("DBL_FindSet")(tableHandle, recordHandle, forUpdate, updateKey);
    }
    internal static uint FindSetSQL(int tableHandle, int recordHandle, uint forUpdate, uint updateKey)
    {
        return DllImportDelegate<FindSetSQLDelegate>("DBL_FindSet")(tableHandle, recordHandle, forUpdate, updateKey);
    }

    /// <summary>
    /// first is declared as a uint rather than a bool and is forwarded as is.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindTopRecNativeDelegate(int tableHandle, int recordHandle, uint first);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint FindTopRecSQLDelegate(int tableHandle, int recordHandle, uint first);
    internal static uint FindTopRecNative(int tableHandle, int recordHandle, uint first)
    {
        return DllImportDelegate<FindTopRecNativeDelegate>("DBL_FindTopRec")(tableHandle, recordHandle, first);
    }
    internal static uint FindTopRecSQL(int tableHandle, int recordHandle, uint first)
    {
        return DllImportDelegate<FindTopRecSQLDelegate>("DBL_FindTopRec")(tableHandle, recordHandle, first);
    }

    /// <summary>
    /// Releases the module once. When the handle is nonzero it calls the Win32 FreeLibrary and sets
    /// DllHandle to zero, so the while condition is false after the first pass and the loop does
    /// not repeat. Called with no module loaded, it does nothing. Afterwards every wrapper throws
    /// the init exception until LoadCFrontLibrary succeeds again.
    /// </summary>
    internal static void FreeLibrary()
    {
        do
        {
            if (DllHandle != IntPtr.Zero)
            {
                // The BOOL result is discarded, and DllHandle is cleared on the next line whatever
                // the Win32 call reports.
                FreeLibrary(DllHandle);
                DllHandle = IntPtr.Zero;
            }
        }
        while (DllHandle != IntPtr.Zero);
    }

    /// <summary>
    /// Takes only the record handle, with no table handle, unlike InitRec and CopyRec.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void FreeRecNativeDelegate(int recordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void FreeRecSQLDelegate(int recordHandle);
    internal static void FreeRecNative(int recordHandle)
    {
        DllImportDelegate<FreeRecNativeDelegate>("DBL_FreeRec")(recordHandle);
    }
    internal static void FreeRecSQL(int recordHandle)
    {
        DllImportDelegate<FreeRecSQLDelegate>("DBL_FreeRec")(recordHandle);
    }

    /// <summary>
    /// Destination buffer, Int16 size and GUID pointer. The opposite conversion, Str_2_GUID, takes
    /// a managed string instead of bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GUID_2_StrNativeDelegate(byte[] guidByteArray, Int16 guidByteArraySize, IntPtr guidPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GUID_2_StrSQLDelegate(byte[] guidByteArray, Int16 guidByteArraySize, IntPtr guidPointer);
    internal static void GUID_2_StrNative(byte[] guidByteArray, Int16 guidByteArraySize, IntPtr guidPointer)
    {
        DllImportDelegate<GUID_2_StrNativeDelegate>("DBL_GUID_2_Str")(guidByteArray, guidByteArraySize, guidPointer);
    }
    internal static void GUID_2_StrSQL(byte[] guidByteArray, Int16 guidByteArraySize, IntPtr guidPointer)
    {
        DllImportDelegate<GUID_2_StrSQLDelegate>("DBL_GUID_2_Str")(guidByteArray, guidByteArraySize, guidPointer);
    }

    /// <summary>
    /// Returns an IntPtr for the table, while SetCurrentKey sends its key as an int[]. The layout
    /// behind the returned pointer is read by the caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr GetCurrentKeyNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr GetCurrentKeySQLDelegate(int tableHandle);
    internal static IntPtr GetCurrentKeyNative(int tableHandle)
    {
        return DllImportDelegate<GetCurrentKeyNativeDelegate>("DBL_GetCurrentKey")(tableHandle);
    }
    internal static IntPtr GetCurrentKeySQL(int tableHandle)
    {
        return DllImportDelegate<GetCurrentKeySQLDelegate>("DBL_GetCurrentKey")(tableHandle);
    }

    /// <summary>
    /// The array is passed by address with no size argument, so the export is not told the array's
    /// length. The uint result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint GetDatabaseNameNativeDelegate(byte[] databaseNameByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint GetDatabaseNameSQLDelegate(byte[] databaseNameByteArray);
    internal static uint GetDatabaseNameNative(byte[] databaseNameByteArray)
    {
        return DllImportDelegate<GetDatabaseNameNativeDelegate>("DBL_GetDatabaseName")(databaseNameByteArray);
    }
    internal static uint GetDatabaseNameSQL(byte[] databaseNameByteArray)
    {
        return DllImportDelegate<GetDatabaseNameSQLDelegate>("DBL_GetDatabaseName")(databaseNameByteArray);
    }

    /// <summary>
    /// Returns an address as an IntPtr. GetFieldDataSize accepts an IntPtr fieldVal of the same
    /// form.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr GetFieldDataAddrNativeDelegate(int tableHandle, int recordHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr GetFieldDataAddrSQLDelegate(int tableHandle, int recordHandle, int fieldNo);
    internal static IntPtr GetFieldDataAddrNative(int tableHandle, int recordHandle, int fieldNo)
    {
        return DllImportDelegate<GetFieldDataAddrNativeDelegate>("DBL_GetFieldDataAddr")(tableHandle, recordHandle, fieldNo);
    }
    internal static IntPtr GetFieldDataAddrSQL(int tableHandle, int recordHandle, int fieldNo)
    {
        return DllImportDelegate<GetFieldDataAddrSQLDelegate>("DBL_GetFieldDataAddr")(tableHandle, recordHandle, fieldNo);
    }

    /// <summary>
    /// Unlike the *_2_Str buffers, the size here is an int, so buffers beyond 32767 bytes can be
    /// described. The int result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFieldDataNativeDelegate(byte[] getFieldDataByteArray, int getFieldDataByteArraySize, int tableHandle, int recordHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFieldDataSQLDelegate(byte[] getFieldDataByteArray, int getFieldDataByteArraySize, int tableHandle, int recordHandle, int fieldNo);
    internal static int GetFieldDataNative(byte[] getFieldDataByteArray, int getFieldDataByteArraySize, int tableHandle,
        int recordHandle, int fieldNo)
    {
        return DllImportDelegate<GetFieldDataNativeDelegate>("DBL_GetFieldData")(getFieldDataByteArray, getFieldDataByteArraySize, tableHandle, recordHandle, fieldNo);
    }
    internal static int GetFieldDataSQL(byte[] getFieldDataByteArray, int getFieldDataByteArraySize, int tableHandle,
        int recordHandle, int fieldNo)
    {
        return DllImportDelegate<GetFieldDataSQLDelegate>("DBL_GetFieldData")(getFieldDataByteArray, getFieldDataByteArraySize, tableHandle, recordHandle, fieldNo);
    }

    /// <summary>
    /// fieldVal is written System.IntPtr in the delegates and IntPtr in the wrappers; both name the
    /// same type.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFieldDataSizeNativeDelegate(int tableHandle, int fieldNo, System.IntPtr fieldVal);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFieldDataSizeSQLDelegate(int tableHandle, int fieldNo, System.IntPtr fieldVal);
    internal static int GetFieldDataSizeNative(int tableHandle, int fieldNo, IntPtr fieldVal)
    {
        return DllImportDelegate<GetFieldDataSizeNativeDelegate>("DBL_GetFieldDataSize")(tableHandle, fieldNo, fieldVal);
    }
    internal static int GetFieldDataSizeSQL(int tableHandle, int fieldNo, IntPtr fieldVal)
    {
        return DllImportDelegate<GetFieldDataSizeSQLDelegate>("DBL_GetFieldDataSize")(tableHandle, fieldNo, fieldVal);
    }

    /// <summary>
    /// Table and field come first, then the buffer and its Int16 size. The int result is returned
    /// unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFilterNativeDelegate(int tableHandle, int fieldNo, byte[] filterByteArray, Int16 filterByteArraySize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetFilterSQLDelegate(int tableHandle, int fieldNo, byte[] filterByteArray, Int16 filterByteArraySize);
    internal static int GetFilterNative(int tableHandle, int fieldNo, byte[] filterByteArray, Int16 filterByteArraySize)
    {
        return DllImportDelegate<GetFilterNativeDelegate>("DBL_GetFilter")(tableHandle, fieldNo, filterByteArray, filterByteArraySize);
    }
    internal static int GetFilterSQL(int tableHandle, int fieldNo, byte[] filterByteArray, Int16 filterByteArraySize)
    {
        return DllImportDelegate<GetFilterSQLDelegate>("DBL_GetFilter")(tableHandle, fieldNo, filterByteArray, filterByteArraySize);
    }

    /// <summary>
    /// Returns an int, the same type SetLanguage accepts as languageID.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetLanguageNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetLanguageSQLDelegate();
    internal static int GetLanguageNative()
    {
        return DllImportDelegate<GetLanguageNativeDelegate>("DBL_GetLanguage")();
    }
    internal static int GetLanguageSQL()
    {
        return DllImportDelegate<GetLanguageSQLDelegate>("DBL_GetLanguage")();
    }

    /// <summary>
    /// The buffer comes first and its length is an int. The export's int result is returned
    /// unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetLastErrorMessageNativeDelegate(byte[] lastErrorMessage, int lastErrorMessageLength);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int GetLastErrorMessageSQLDelegate(byte[] lastErrorMessage, int lastErrorMessageLength);
    internal static int GetLastErrorMessageNative(byte[] lastErrorMessage, int lastErrorMessageLength)
    {
        return DllImportDelegate<GetLastErrorMessageNativeDelegate>("DBL_GetLastErrorMessage")(lastErrorMessage, lastErrorMessageLength);
    }
    internal static int GetLastErrorMessageSQL(byte[] lastErrorMessage, int lastErrorMessageLength)
    {
        return DllImportDelegate<GetLastErrorMessageSQLDelegate>("DBL_GetLastErrorMessage")(lastErrorMessage, lastErrorMessageLength);
    }

    /// <summary>
    /// The minValue and maxValue arrays carry no sizes. SetRange uses the same four-argument
    /// layout.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetRangeNativeDelegate(int tableHandle, int fieldNo,
        byte[] minValueByteArray, byte[] maxValueByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetRangeSQLDelegate(int tableHandle, int fieldNo,
        byte[] minValueByteArray, byte[] maxValueByteArray);
    internal static void GetRangeNative(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray)
    {
        DllImportDelegate<GetRangeNativeDelegate>("DBL_GetRange")(tableHandle, fieldNo, minValueByteArray, maxValueByteArray);
    }
    internal static void GetRangeSQL(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray)
    {
        DllImportDelegate<GetRangeSQLDelegate>("DBL_GetRange")(tableHandle, fieldNo, minValueByteArray, maxValueByteArray);
    }

    /// <summary>
    /// The buffer size is an int and useFieldNames is a uint. The export returns nothing to managed
    /// code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetViewNativeDelegate(int tableHandle, byte[] getViewByteArray, int getViewByteArraySize, uint useFieldNames);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void GetViewSQLDelegate(int tableHandle, byte[] getViewByteArray, int getViewByteArraySize, uint useFieldNames);
    internal static void GetViewNative(int tableHandle, byte[] getViewByteArray, int getViewByteArraySize, uint useFieldNames)
    {
        DllImportDelegate<GetViewNativeDelegate>("DBL_GetView")(tableHandle, getViewByteArray, getViewByteArraySize, useFieldNames);
    }
    internal static void GetViewSQL(int tableHandle, byte[] getViewByteArray, int getViewByteArraySize, uint useFieldNames)
    {
        DllImportDelegate<GetViewSQLDelegate>("DBL_GetView")(tableHandle, getViewByteArray, getViewByteArraySize, useFieldNames);
    }

    /// <summary>
    /// timePointer is the destination and comes first; hour, minute, second and thousandths are
    /// plain ints passed by value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void HMST_2_TimeNativeDelegate(IntPtr timePointer, int hour, int minute, int second, int thousandths);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void HMST_2_TimeSQLDelegate(IntPtr timePointer, int hour, int minute, int second, int thousandths);
    internal static void HMST_2_TimeNative(IntPtr timePointer, int hour, int minute, int second, int thousandths)
    {
        DllImportDelegate<HMST_2_TimeNativeDelegate>("DBL_HMST_2_Time")(timePointer, hour, minute, second, thousandths);
    }
    internal static void HMST_2_TimeSQL(IntPtr timePointer, int hour, int minute, int second, int thousandths)
    {
        DllImportDelegate<HMST_2_TimeSQLDelegate>("DBL_HMST_2_Time")(timePointer, hour, minute, second, thousandths);
    }

    /// <summary>
    /// bool hide uses default delegate marshalling, which sends it as a 4-byte Win32 BOOL. The
    /// delegates declare an int result, but both wrappers are void and discard it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int HideMessageShowHandlerNativeDelegate(bool hide);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int HideMessageShowHandlerSQLDelegate(bool hide);
    internal static void HideMessageShowHandlerNative(bool hide)
    {
        DllImportDelegate<HideMessageShowHandlerNativeDelegate>("DBL_HideMessageShowHandler")(hide);
    }
    internal static void HideMessageShowHandlerSQL(bool hide)
    {
        DllImportDelegate<HideMessageShowHandlerSQLDelegate>("DBL_HideMessageShowHandler")(hide);
    }

    /// <summary>
    /// DBL_Init has one delegate per suffix, declared apart from the pairs. Like every wrapper,
    /// InitNative needs DllHandle set first, so LoadCFrontLibrary must run before initialisation or
    /// DllImportDelegate throws.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int InitNativeDelegate();
    internal static int InitNative()
    {
        return DllImportDelegate<InitNativeDelegate>("DBL_Init")();
    }

    /// <summary>
    /// Takes a table and a record handle and returns nothing.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void InitRecNativeDelegate(int tableHandle, int recordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void InitRecSQLDelegate(int tableHandle, int recordHandle);
    internal static void InitRecNative(int tableHandle, int recordHandle)
    {
        DllImportDelegate<InitRecNativeDelegate>("DBL_InitRec")(tableHandle, recordHandle);
    }
    internal static void InitRecSQL(int tableHandle, int recordHandle)
    {
        DllImportDelegate<InitRecSQLDelegate>("DBL_InitRec")(tableHandle, recordHandle);
    }

    /// <summary>
    /// SQL counterpart of InitNative, returning the same int from DBL_Init.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int InitSQLDelegate();
    internal static int InitSQL()
    {
        return DllImportDelegate<InitSQLDelegate>("DBL_Init")();
    }

    /// <summary>
    /// InsertRec, ModifyRec and DeleteRec all return a uint from a table and record handle, which
    /// the wrappers do not interpret.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint InsertRecNativeDelegate(int tableHandle, int recordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint InsertRecSQLDelegate(int tableHandle, int recordHandle);
    internal static uint InsertRecNative(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<InsertRecNativeDelegate>("DBL_InsertRec")(tableHandle, recordHandle);
    }
    internal static uint InsertRecSQL(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<InsertRecSQLDelegate>("DBL_InsertRec")(tableHandle, recordHandle);
    }

    /// <summary>
    /// Returns the export's int for the table handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int KeyCountNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int KeyCountSQLDelegate(int tableHandle);
    internal static int KeyCountNative(int tableHandle)
    {
        return DllImportDelegate<KeyCountNativeDelegate>("DBL_KeyCount")(tableHandle);
    }
    internal static int KeyCountSQL(int tableHandle)
    {
        return DllImportDelegate<KeyCountSQLDelegate>("DBL_KeyCount")(tableHandle);
    }

    /// <summary>
    /// Only an SQL-suffixed wrapper exists for DBL_KeySQLIndexFields. It can still be called while
    /// cfront.dll is loaded; then GetProcAddress alone decides whether that library has the export.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr KeySQLIndexFieldsSQLDelegate(int tableHandle, int[] key);
    internal static IntPtr KeySQLIndexFieldsSQL(int tableHandle, int[] key)
    {
        return DllImportDelegate<KeySQLIndexFieldsSQLDelegate>("DBL_KeySQLIndexFields")(tableHandle, key);
    }

    /// <summary>
    /// Takes a key as an int[] and returns an IntPtr, like KeySQLIndexFields.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr KeySumFieldsNativeDelegate(int tableHandle, int[] key);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr KeySumFieldsSQLDelegate(int tableHandle, int[] key);
    internal static IntPtr KeySumFieldsNative(int tableHandle, int[] key)
    {
        return DllImportDelegate<KeySumFieldsNativeDelegate>("DBL_KeySumFields")(tableHandle, key);
    }
    internal static IntPtr KeySumFieldsSQL(int tableHandle, int[] key)
    {
        return DllImportDelegate<KeySumFieldsSQLDelegate>("DBL_KeySumFields")(tableHandle, key);
    }

    /// <summary>
    /// Chooses the library file from CFWrapper.DriverType: when its integer value is 0 it loads
    /// cfront.dll from cfrontDirectory, and any other value loads cfrontsql.dll. Path.Combine joins
    /// the parts, so a directory d yields d\cfront.dll.
    /// </summary>
    internal static IntPtr LoadCFrontLibrary(string cfrontDirectory)
    {
        // The handle reads zero from this point. If the load below fails it stays zero, so the
        // wrappers keep raising the init exception.
        DllHandle = IntPtr.Zero;

        DllHandle = (int)CFWrapper.DriverType == 0 ?
            LoadLibrary(Path.Combine(cfrontDirectory, "cfront.dll")) :
            LoadLibrary(Path.Combine(cfrontDirectory, "cfrontsql.dll"));

        // On success the new handle is both stored and returned.
        if (DllHandle != IntPtr.Zero)
        {
            return DllHandle;
        }

        // Marshal.GetHRForLastWin32Error reads the error code kept because LoadLibrary sets
        // SetLastError, and maps it to an HRESULT; Win32 code 2, for example, becomes 0x80070002.
        // GetExceptionForHR then builds the matching exception. The null-forgiving operator covers
        // that method's nullable return type.
        throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error())!;
    }

    /// <summary>
    /// The file name crosses as raw bytes, so the caller chooses its encoding.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LoadLicenseFileNativeDelegate(byte[] fileNameByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LoadLicenseFileSQLDelegate(byte[] fileNameByteArray);
    internal static void LoadLicenseFileNative(byte[] fileNameByteArray)
    {
        DllImportDelegate<LoadLicenseFileNativeDelegate>("DBL_LoadLicenseFile")(fileNameByteArray);
    }
    internal static void LoadLicenseFileSQL(byte[] fileNameByteArray)
    {
        DllImportDelegate<LoadLicenseFileSQLDelegate>("DBL_LoadLicenseFile")(fileNameByteArray);
    }

    /// <summary>
    /// lockMode is sent as the underlying integer of NavisionTableLockMode.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LockTableNativeDelegate(int tableHandle, NavisionTableLockMode lockMode);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void LockTableSQLDelegate(int tableHandle, NavisionTableLockMode lockMode);
    internal static void LockTableNative(int tableHandle, NavisionTableLockMode lockMode)
    {
        DllImportDelegate<LockTableNativeDelegate>("DBL_LockTable")(tableHandle, lockMode);
    }
    internal static void LockTableSQL(int tableHandle, NavisionTableLockMode lockMode)
    {
        DllImportDelegate<LockTableSQLDelegate>("DBL_LockTable")(tableHandle, lockMode);
    }

    /// <summary>
    /// Returns a uint from a table and record handle; the wrapper passes it back unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint ModifyRecNativeDelegate(int tableHandle, int recordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint ModifyRecSQLDelegate(int tableHandle, int recordHandle);
    internal static uint ModifyRecNative(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<ModifyRecNativeDelegate>("DBL_ModifyRec")(tableHandle, recordHandle);
    }
    internal static uint ModifyRecSQL(int tableHandle, int recordHandle)
    {
        return DllImportDelegate<ModifyRecSQLDelegate>("DBL_ModifyRec")(tableHandle, recordHandle);
    }

    /// <summary>
    /// companyName is passed as raw bytes and the IntPtr result is returned without conversion.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NextCompanyNativeDelegate(byte[] companyName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NextCompanySQLDelegate(byte[] companyName);
    internal static IntPtr NextCompanyNative(byte[] companyName)
    {
        return DllImportDelegate<NextCompanyNativeDelegate>("DBL_NextCompany")(companyName);
    }
    internal static IntPtr NextCompanySQL(byte[] companyName)
    {
        return DllImportDelegate<NextCompanySQLDelegate>("DBL_NextCompany")(companyName);
    }

    /// <summary>
    /// Takes a field number and returns an int; the export decides which number comes back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NextFieldNativeDelegate(int tableHandle, int fieldNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NextFieldSQLDelegate(int tableHandle, int fieldNo);
    internal static int NextFieldNative(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<NextFieldNativeDelegate>("DBL_NextField")(tableHandle, fieldNo);
    }
    internal static int NextFieldSQL(int tableHandle, int fieldNo)
    {
        return DllImportDelegate<NextFieldSQLDelegate>("DBL_NextField")(tableHandle, fieldNo);
    }

    /// <summary>
    /// Takes the key as a pinned int[] with no count and returns an IntPtr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NextKeyNativeDelegate(int tableHandle, int[] key);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NextKeySQLDelegate(int tableHandle, int[] key);
    internal static IntPtr NextKeyNative(int tableHandle, int[] key)
    {
        return DllImportDelegate<NextKeyNativeDelegate>("DBL_NextKey")(tableHandle, key);
    }
    internal static IntPtr NextKeySQL(int tableHandle, int[] key)
    {
        return DllImportDelegate<NextKeySQLDelegate>("DBL_NextKey")(tableHandle, key);
    }

    /// <summary>
    /// step is an Int16, so a step is limited to -32768 to 32767. The Int16 result is returned
    /// unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 NextRecNativeDelegate(int tableHandle, int recordHandle, Int16 step);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int16 NextRecSQLDelegate(int tableHandle, int recordHandle, Int16 step);
    internal static Int16 NextRecNative(int tableHandle, int recordHandle, Int16 step)
    {
        return DllImportDelegate<NextRecNativeDelegate>("DBL_NextRec")(tableHandle, recordHandle, step);
    }
    internal static Int16 NextRecSQL(int tableHandle, int recordHandle, Int16 step)
    {
        return DllImportDelegate<NextRecSQLDelegate>("DBL_NextRec")(tableHandle, recordHandle, step);
    }

    /// <summary>
    /// Takes and returns a table number as an int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NextTableNativeDelegate(int tableNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int NextTableSQLDelegate(int tableNo);
    internal static int NextTableNative(int tableNo)
    {
        return DllImportDelegate<NextTableNativeDelegate>("DBL_NextTable")(tableNo);
    }
    internal static int NextTableSQL(int tableNo)
    {
        return DllImportDelegate<NextTableSQLDelegate>("DBL_NextTable")(tableNo);
    }

    /// <summary>
    /// Mirror of Ansi2OEMBuff. The export string is DBL_Oem2AnsiBuff, with different capitalisation
    /// from the method name, and GetProcAddress matches names case-sensitively.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OEM2AnsiBuffNativeDelegate(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OEM2AnsiBuffSQLDelegate(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray);
    internal static void OEM2AnsiBuffNative(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray)
    {
        DllImportDelegate<OEM2AnsiBuffNativeDelegate>("DBL_Oem2AnsiBuff")(sourceByteArray, destinationByteArray, sizeDestinationByteArray);
    }
    internal static void OEM2AnsiBuffSQL(byte[] sourceByteArray, byte[] destinationByteArray, int sizeDestinationByteArray)
    {
        DllImportDelegate<OEM2AnsiBuffSQLDelegate>("DBL_Oem2AnsiBuff")(sourceByteArray, destinationByteArray, sizeDestinationByteArray);
    }

    /// <summary>
    /// companyName crosses as raw bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OpenCompanyNativeDelegate(byte[] companyName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void OpenCompanySQLDelegate(byte[] companyName);
    internal static void OpenCompanyNative(byte[] companyName)
    {
        DllImportDelegate<OpenCompanyNativeDelegate>("DBL_OpenCompany")(companyName);
    }
    internal static void OpenCompanySQL(byte[] companyName)
    {
        DllImportDelegate<OpenCompanySQLDelegate>("DBL_OpenCompany")(companyName);
    }

    /// <summary>
    /// The handle written through the out parameter is the int that the table-handle functions
    /// take; the uint result is returned separately.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint OpenTableNativeDelegate(out int tableHandle, int tableNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint OpenTableSQLDelegate(out int tableHandle, int tableNo);
    internal static uint OpenTableNative(out int tableHandle, int tableNo)
    {
        return DllImportDelegate<OpenTableNativeDelegate>("DBL_OpenTable")(out tableHandle, tableNo);
    }
    internal static uint OpenTableSQL(out int tableHandle, int tableNo)
    {
        return DllImportDelegate<OpenTableSQLDelegate>("DBL_OpenTable")(out tableHandle, tableNo);
    }

    /// <summary>
    /// Same shape as OpenTable, bound to DBL_OpenTemporaryTable.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint OpenTemporaryTableNativeDelegate(out int tableHandle, int tableNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint OpenTemporaryTableSQLDelegate(out int tableHandle, int tableNo);
    internal static uint OpenTemporaryTableNative(out int tableHandle, int tableNo)
    {
        return DllImportDelegate<OpenTemporaryTableNativeDelegate>("DBL_OpenTemporaryTable")(out tableHandle, tableNo);
    }
    internal static uint OpenTemporaryTableSQL(out int tableHandle, int tableNo)
    {
        return DllImportDelegate<OpenTemporaryTableSQLDelegate>("DBL_OpenTemporaryTable")(out tableHandle, tableNo);
    }

    /// <summary>
    /// The managed name is RecordCount, but the export resolved is DBL_RecCount.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int RecordCountNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int RecordCountSQLDelegate(int tableHandle);
    internal static int RecordCountNative(int tableHandle)
    {
        return DllImportDelegate<RecordCountNativeDelegate>("DBL_RecCount")(tableHandle);
    }
    internal static int RecordCountSQL(int tableHandle)
    {
        return DllImportDelegate<RecordCountSQLDelegate>("DBL_RecCount")(tableHandle);
    }

    /// <summary>
    /// The export is spelled DBL_RECORDID_2_Str with an uppercase middle part. GetProcAddress is
    /// case-sensitive, so the string must match exactly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void RecordID_2_StrNativeDelegate(byte[] recordIDByteArray, Int16 recordIDByteArraySize, IntPtr recordIDPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void RecordID_2_StrSQLDelegate(byte[] recordIDByteArray, Int16 recordIDByteArraySize, IntPtr recordIDPointer);
    internal static void RecordID_2_StrNative(byte[] recordIDByteArray, Int16 recordIDByteArraySize, IntPtr recordIDPointer)
    {
        DllImportDelegate<RecordID_2_StrNativeDelegate>("DBL_RECORDID_2_Str")(recordIDByteArray, recordIDByteArraySize, recordIDPointer);
    }
    internal static void RecordID_2_StrSQL(byte[] recordIDByteArray, Int16 recordIDByteArraySize, IntPtr recordIDPointer)
    {
        DllImportDelegate<RecordID_2_StrSQLDelegate>("DBL_RECORDID_2_Str")(recordIDByteArray, recordIDByteArraySize, recordIDPointer);
    }

    /// <summary>
    /// No arguments and no result; any effect is on state inside the loaded library.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ReleaseAllObjectsNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ReleaseAllObjectsSQLDelegate();
    internal static void ReleaseAllObjectsNative()
    {
        DllImportDelegate<ReleaseAllObjectsNativeDelegate>("DBL_ReleaseAllObjects")();
    }
    internal static void ReleaseAllObjectsSQL()
    {
        DllImportDelegate<ReleaseAllObjectsSQLDelegate>("DBL_ReleaseAllObjects")();
    }

    /// <summary>
    /// The new record handle comes before the old one, and the uint result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint RenameRecNativeDelegate(int tableHandle, int newRecordHandle, int oldRecordHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint RenameRecSQLDelegate(int tableHandle, int newRecordHandle, int oldRecordHandle);
    internal static uint RenameRecNative(int tableHandle, int newRecordHandle, int oldRecordHandle)
    {
        return DllImportDelegate<RenameRecNativeDelegate>("DBL_RenameRec")(tableHandle, newRecordHandle, oldRecordHandle);
    }
    internal static uint RenameRecSQL(int tableHandle, int newRecordHandle, int oldRecordHandle)
    {
        return DllImportDelegate<RenameRecSQLDelegate>("DBL_RenameRec")(tableHandle, newRecordHandle, oldRecordHandle);
    }

    /// <summary>
    /// The destination pointer comes first, then the int value by value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S32_2_BCDNativeDelegate(IntPtr bcdPointer, int bcdInteger);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S32_2_BCDSQLDelegate(IntPtr bcdPointer, int bcdInteger);
    internal static void S32_2_BCDNative(IntPtr bcdPointer, int bcdInteger)
    {
        DllImportDelegate<S32_2_BCDNativeDelegate>("DBL_S32_2_BCD")(bcdPointer, bcdInteger);
    }
    internal static void S32_2_BCDSQL(IntPtr bcdPointer, int bcdInteger)
    {
        DllImportDelegate<S32_2_BCDSQLDelegate>("DBL_S32_2_BCD")(bcdPointer, bcdInteger);
    }

    /// <summary>
    /// The destination pointer comes first, then the 32-bit int by value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S32_2_S64NativeDelegate(IntPtr bigIntegerPointer, int integer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S32_2_S64SQLDelegate(IntPtr bigIntegerPointer, int integer);
    internal static void S32_2_S64Native(IntPtr bigIntegerPointer, int integer)
    {
        DllImportDelegate<S32_2_S64NativeDelegate>("DBL_S32_2_S64")(bigIntegerPointer, integer);
    }
    internal static void S32_2_S64SQL(IntPtr bigIntegerPointer, int integer)
    {
        DllImportDelegate<S32_2_S64SQLDelegate>("DBL_S32_2_S64")(bigIntegerPointer, integer);
    }

    /// <summary>
    /// Both arguments are pointers. The one named integer comes first and the 64-bit source second,
    /// so the caller allocates native memory for both.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S64_2_S32NativeDelegate(IntPtr integer, IntPtr bigIntegerPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S64_2_S32SQLDelegate(IntPtr integer, IntPtr bigIntegerPointer);
    internal static void S64_2_S32Native(IntPtr integer, IntPtr bigIntegerPointer)
    {
        DllImportDelegate<S64_2_S32NativeDelegate>("DBL_S64_2_S32")(integer, bigIntegerPointer);
    }
    internal static void S64_2_S32SQL(IntPtr integer, IntPtr bigIntegerPointer)
    {
        DllImportDelegate<S64_2_S32SQLDelegate>("DBL_S64_2_S32")(integer, bigIntegerPointer);
    }

    /// <summary>
    /// Destination buffer, Int16 size and a pointer to the 64-bit value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S64_2_StrNativeDelegate(byte[] bigIntegerByteArray, Int16 bigIntegerByteArraySize, IntPtr bigIntegerPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void S64_2_StrSQLDelegate(byte[] bigIntegerByteArray, Int16 bigIntegerByteArraySize, IntPtr bigIntegerPointer);
    internal static void S64_2_StrNative(byte[] bigIntegerByteArray, Int16 bigIntegerByteArraySize, IntPtr bigIntegerPointer)
    {
        DllImportDelegate<S64_2_StrNativeDelegate>("DBL_S64_2_Str")(bigIntegerByteArray, bigIntegerByteArraySize, bigIntegerPointer);
    }
    internal static void S64_2_StrSQL(byte[] bigIntegerByteArray, Int16 bigIntegerByteArraySize, IntPtr bigIntegerPointer)
    {
        DllImportDelegate<S64_2_StrSQLDelegate>("DBL_S64_2_Str")(bigIntegerByteArray, bigIntegerByteArraySize, bigIntegerPointer);
    }

    /// <summary>
    /// No arguments and no result.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SelectLatestVersionNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SelectLatestVersionSQLDelegate();
    internal static void SelectLatestVersionNative()
    {
        DllImportDelegate<SelectLatestVersionNativeDelegate>("DBL_SelectLatestVersion")();
    }
    internal static void SelectLatestVersionSQL()
    {
        DllImportDelegate<SelectLatestVersionSQLDelegate>("DBL_SelectLatestVersion")();
    }

    /// <summary>
    /// The key crosses as a pinned int[] with no count; the uint result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint SetCurrentKeyNativeDelegate(int tableHandle, int[] key);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint SetCurrentKeySQLDelegate(int tableHandle, int[] key);
    internal static uint SetCurrentKeyNative(int tableHandle, int[] key)
    {
        return DllImportDelegate<SetCurrentKeyNativeDelegate>("DBL_SetCurrentKey")(tableHandle, key);
    }
    internal static uint SetCurrentKeySQL(int tableHandle, int[] key)
    {
        return DllImportDelegate<SetCurrentKeySQLDelegate>("DBL_SetCurrentKey")(tableHandle, key);
    }

    /// <summary>
    /// The parameter is a managed delegate that the marshaller turns into a native function
    /// pointer, valid only while the delegate object is alive. This class does not store it, so the
    /// caller must keep a reference for as long as the library may call back. The returned IntPtr
    /// is passed back unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr SetExceptionHandlerNativeDelegate(NavisionMessageHandler.ExeceptionHandlerDelegate exceptionFuncPtr);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr SetExceptionHandlerSQLDelegate(NavisionMessageHandler.ExeceptionHandlerDelegate exceptionFuncPtr);
    internal static IntPtr SetExceptionHandlerNative(NavisionMessageHandler.ExeceptionHandlerDelegate exceptionFuncPtr)
    {
        return DllImportDelegate<SetExceptionHandlerNativeDelegate>("DBL_SetExceptionHandler")(exceptionFuncPtr);
    }
    internal static IntPtr SetExceptionHandlerSQL(NavisionMessageHandler.ExeceptionHandlerDelegate exceptionFuncPtr)
    {
        return DllImportDelegate<SetExceptionHandlerSQLDelegate>("DBL_SetExceptionHandler")(exceptionFuncPtr);
    }

    /// <summary>
    /// The filter text crosses as raw bytes with no size argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetFilterNativeDelegate(int tableHandle, int fieldNo, byte[] filterByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetFilterSQLDelegate(int tableHandle, int fieldNo, byte[] filterByteArray);
    internal static void SetFilterNative(int tableHandle, int fieldNo, byte[] filterByteArray)
    {
        DllImportDelegate<SetFilterNativeDelegate>("DBL_SetFilter")(tableHandle, fieldNo, filterByteArray);
    }
    internal static void SetFilterSQL(int tableHandle, int fieldNo, byte[] filterByteArray)
    {
        DllImportDelegate<SetFilterSQLDelegate>("DBL_SetFilter")(tableHandle, fieldNo, filterByteArray);
    }

    /// <summary>
    /// languageID is a plain int, the same type GetLanguage returns.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetLanguageNativeDelegate(int languageID);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetLanguageSQLDelegate(int languageID);
    internal static void SetLanguageNative(int languageID)
    {
        DllImportDelegate<SetLanguageNativeDelegate>("DBL_SetLanguage")(languageID);
    }
    internal static void SetLanguageSQL(int languageID)
    {
        DllImportDelegate<SetLanguageSQLDelegate>("DBL_SetLanguage")(languageID);
    }

    /// <summary>
    /// The path crosses as raw bytes, so the caller chooses its encoding.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetNavisionPathNativeDelegate(byte[] path);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetNavisionPathSQLDelegate(byte[] path);
    internal static void SetNavisionPathNative(byte[] path)
    {
        DllImportDelegate<SetNavisionPathNativeDelegate>("DBL_SetNavisionPath")(path);
    }
    internal static void SetNavisionPathSQL(byte[] path)
    {
        DllImportDelegate<SetNavisionPathSQLDelegate>("DBL_SetNavisionPath")(path);
    }

    /// <summary>
    /// Uses the same four-argument layout as GetRange: table, field, then the minimum and maximum
    /// byte arrays without sizes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetRangeNativeDelegate(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetRangeSQLDelegate(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray);
    internal static void SetRangeNative(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray)
    {
        DllImportDelegate<SetRangeNativeDelegate>("DBL_SetRange")(tableHandle, fieldNo, minValueByteArray, maxValueByteArray);
    }
    internal static void SetRangeSQL(int tableHandle, int fieldNo, byte[] minValueByteArray, byte[] maxValueByteArray)
    {
        DllImportDelegate<SetRangeSQLDelegate>("DBL_SetRange")(tableHandle, fieldNo, minValueByteArray, maxValueByteArray);
    }

    /// <summary>
    /// The view text crosses as a raw byte array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetViewNativeDelegate(int tableHandle, byte[] setViewByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetViewSQLDelegate(int tableHandle, byte[] setViewByteArray);
    internal static void SetViewNative(int tableHandle, byte[] setViewByteArray)
    {
        DllImportDelegate<SetViewNativeDelegate>("DBL_SetView")(tableHandle, setViewByteArray);
    }
    internal static void SetViewSQL(int tableHandle, byte[] setViewByteArray)
    {
        DllImportDelegate<SetViewSQLDelegate>("DBL_SetView")(tableHandle, setViewByteArray);
    }

    /// <summary>
    /// Reverses Alpha_2_Str: the destination pointer comes first, then the Int16 size, then the
    /// source bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_AlphaNativeDelegate(IntPtr alphaPointer, Int16 alphaByteArraySize, byte[] alphaByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_AlphaSQLDelegate(IntPtr alphaPointer, Int16 alphaByteArraySize, byte[] alphaByteArray);
    internal static void Str_2_AlphaNative(IntPtr alphaPointer, Int16 alphaByteArraySize, byte[] alphaByteArray)
    {
        DllImportDelegate<Str_2_AlphaNativeDelegate>("DBL_Str_2_Alpha")(alphaPointer, alphaByteArraySize, alphaByteArray);
    }
    internal static void Str_2_AlphaSQL(IntPtr alphaPointer, Int16 alphaByteArraySize, byte[] alphaByteArray)
    {
        DllImportDelegate<Str_2_AlphaSQLDelegate>("DBL_Str_2_Alpha")(alphaPointer, alphaByteArraySize, alphaByteArray);
    }

    /// <summary>
    /// The destination pointer comes first and the text bytes second.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_BCDNativeDelegate(IntPtr bcdPointer, byte[] bcdByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_BCDSQLDelegate(IntPtr bcdPointer, byte[] bcdByteArray);
    internal static void Str_2_BCDNative(IntPtr bcdPointer, byte[] bcdByteArray)
    {
        DllImportDelegate<Str_2_BCDNativeDelegate>("DBL_Str_2_BCD")(bcdPointer, bcdByteArray);
    }
    internal static void Str_2_BCDSQL(IntPtr bcdPointer, byte[] bcdByteArray)
    {
        DllImportDelegate<Str_2_BCDSQLDelegate>("DBL_Str_2_BCD")(bcdPointer, bcdByteArray);
    }

    /// <summary>
    /// Both sides are byte arrays: the destination with its Int16 size, then the source. No native
    /// pointer is involved.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DateFormulaNativeDelegate(byte[] dateFormulaByteArrayDestination, Int16 dateFormulaByteArrayDestinationSize, byte[] dateFormulaByteArraySource);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DateFormulaSQLDelegate(byte[] dateFormulaByteArrayDestination, Int16 dateFormulaByteArrayDestinationSize, byte[] dateFormulaByteArraySource);
    internal static void Str_2_DateFormulaNative(byte[] dateFormulaByteArrayDestination, Int16 dateFormulaByteArrayDestinationSize, byte[] dateFormulaByteArraySource)
    {
        DllImportDelegate<Str_2_DateFormulaNativeDelegate>("DBL_Str_2_DateFormula")(dateFormulaByteArrayDestination, dateFormulaByteArrayDestinationSize, dateFormulaByteArraySource);
    }
    internal static void Str_2_DateFormulaSQL(byte[] dateFormulaByteArrayDestination, Int16 dateFormulaByteArrayDestinationSize, byte[] dateFormulaByteArraySource)
    {
        DllImportDelegate<Str_2_DateFormulaSQLDelegate>("DBL_Str_2_DateFormula")(dateFormulaByteArrayDestination, dateFormulaByteArrayDestinationSize, dateFormulaByteArraySource);
    }

    /// <summary>
    /// The destination pointer comes first, then the date text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DateNativeDelegate(IntPtr datePointer, byte[] dateByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DateSQLDelegate(IntPtr datePointer, byte[] dateByteArray);
    internal static void Str_2_DateNative(IntPtr datePointer, byte[] dateByteArray)
    {
        DllImportDelegate<Str_2_DateNativeDelegate>("DBL_Str_2_Date")(datePointer, dateByteArray);
    }
    internal static void Str_2_DateSQL(IntPtr datePointer, byte[] dateByteArray)
    {
        DllImportDelegate<Str_2_DateSQLDelegate>("DBL_Str_2_Date")(datePointer, dateByteArray);
    }

    /// <summary>
    /// The destination pointer comes first, then the datetime text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DatetimeNativeDelegate(IntPtr dateTimePointer, byte[] dateTimeByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DatetimeSQLDelegate(IntPtr dateTimePointer, byte[] dateTimeByteArray);
    internal static void Str_2_DatetimeNative(IntPtr dateTimePointer, byte[] dateTimeByteArray)
    {
        DllImportDelegate<Str_2_DatetimeNativeDelegate>("DBL_Str_2_Datetime")(dateTimePointer, dateTimeByteArray);
    }
    internal static void Str_2_DatetimeSQL(IntPtr dateTimePointer, byte[] dateTimeByteArray)
    {
        DllImportDelegate<Str_2_DatetimeSQLDelegate>("DBL_Str_2_Datetime")(dateTimePointer, dateTimeByteArray);
    }

    /// <summary>
    /// Adds a trailing uint utcTime to the Str_2_Datetime layout.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_Datetime_ExNativeDelegate(IntPtr dateTimePointer, byte[] dateTimeByteArray, uint utcTime);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_Datetime_ExSQLDelegate(IntPtr dateTimePointer, byte[] dateTimeByteArray, uint utcTime);
    internal static void Str_2_Datetime_ExNative(IntPtr dateTimePointer, byte[] dateTimeByteArray, uint utcTime)
    {
        DllImportDelegate<Str_2_Datetime_ExNativeDelegate>("DBL_Str_2_Datetime_Ex")(dateTimePointer, dateTimeByteArray, utcTime);
    }
    internal static void Str_2_Datetime_ExSQL(IntPtr dateTimePointer, byte[] dateTimeByteArray, uint utcTime)
    {
        DllImportDelegate<Str_2_Datetime_ExSQLDelegate>("DBL_Str_2_Datetime_Ex")(dateTimePointer, dateTimeByteArray, utcTime);
    }

    /// <summary>
    /// The destination pointer comes first, then the duration text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DurationNativeDelegate(IntPtr durationPointer, byte[] durationByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_DurationSQLDelegate(IntPtr durationPointer, byte[] durationByteArray);
    internal static void Str_2_DurationNative(IntPtr durationPointer, byte[] durationByteArray)
    {
        DllImportDelegate<Str_2_DurationNativeDelegate>("DBL_Str_2_Duration")
        (durationPointer, durationByteArray);
    }
    internal static void Str_2_DurationSQL(IntPtr durationPointer, byte[] durationByteArray)
    {
        DllImportDelegate<Str_2_DurationSQLDelegate>("DBL_Str_2_Duration")
        (durationPointer, durationByteArray);
    }

    /// <summary>
    /// The three identifiers, table, record and field, come first and the text bytes last.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_FieldNativeDelegate(int tableHandle,
        int recordHandle, int fieldNo, byte[] fieldStringByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_FieldSQLDelegate(int tableHandle,
        int recordHandle, int fieldNo, byte[] fieldStringByteArray);
    internal static void Str_2_FieldNative(int tableHandle, int recordHandle,
        int fieldNo, byte[] fieldStringByteArray)
    {
        DllImportDelegate<Str_2_FieldNativeDelegate>("DBL_Str_2_Field")
        (tableHandle, recordHandle, fieldNo, fieldStringByteArray);
    }
    internal static void Str_2_FieldSQL(int tableHandle, int recordHandle,
        int fieldNo, byte[] fieldStringByteArray)
    {
        DllImportDelegate<Str_2_FieldSQLDelegate>("DBL_Str_2_Field")
        (tableHandle, recordHandle, fieldNo, fieldStringByteArray);
    }

    /// <summary>
    /// guidString is a managed string, marshalled by default delegate rules as an ANSI
    /// null-terminated copy; the other Str_2_* pairs take a byte[] instead.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_GUIDNativeDelegate(IntPtr guidPointer, string guidString);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_GUIDSQLDelegate(IntPtr guidPointer, string guidString);
    internal static void Str_2_GUIDNative(IntPtr guidPointer, string guidString)
    {
        DllImportDelegate<Str_2_GUIDNativeDelegate>("DBL_Str_2_GUID")(guidPointer, guidString);
    }
    internal static void Str_2_GUIDSQL(IntPtr guidPointer, string guidString)
    {
        DllImportDelegate<Str_2_GUIDSQLDelegate>("DBL_Str_2_GUID")(guidPointer, guidString);
    }

    /// <summary>
    /// The export name again uses uppercase RECORDID, which must match exactly for GetProcAddress.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_RecordIDNativeDelegate(IntPtr recordIDPointer, byte[] recordIDByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_RecordIDSQLDelegate(IntPtr recordIDPointer, byte[] recordIDByteArray);
    internal static void Str_2_RecordIDNative(IntPtr recordIDPointer, byte[] recordIDByteArray)
    {
        DllImportDelegate<Str_2_RecordIDNativeDelegate>("DBL_Str_2_RECORDID")(recordIDPointer, recordIDByteArray);
    }
    internal static void Str_2_RecordIDSQL(IntPtr recordIDPointer, byte[] recordIDByteArray)
    {
        DllImportDelegate<Str_2_RecordIDSQLDelegate>("DBL_Str_2_RECORDID")(recordIDPointer, recordIDByteArray);
    }

    /// <summary>
    /// The destination pointer comes first, then the text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_S64NativeDelegate(IntPtr bigIntegerPointer, byte[] bigIntegerByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_S64SQLDelegate(IntPtr bigIntegerPointer, byte[] bigIntegerByteArray);
    internal static void Str_2_S64Native(IntPtr bigIntegerPointer, byte[] bigIntegerByteArray)
    {
        DllImportDelegate<Str_2_S64NativeDelegate>("DBL_Str_2_S64")(bigIntegerPointer, bigIntegerByteArray);
    }
    internal static void Str_2_S64SQL(IntPtr bigIntegerPointer, byte[] bigIntegerByteArray)
    {
        DllImportDelegate<Str_2_S64SQLDelegate>("DBL_Str_2_S64")(bigIntegerPointer, bigIntegerByteArray);
    }

    /// <summary>
    /// The destination pointer comes first, then the filter text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_TableFilterNativeDelegate(IntPtr tableFilterPointer, byte[] tableFilterByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_TableFilterSQLDelegate(IntPtr tableFilterPointer, byte[] tableFilterByteArray);
    internal static void Str_2_TableFilterNative(IntPtr tableFilterPointer, byte[] tableFilterByteArray)
    {
        DllImportDelegate<Str_2_TableFilterNativeDelegate>("DBL_Str_2_TableFilter")(tableFilterPointer, tableFilterByteArray);
    }
    internal static void Str_2_TableFilterSQL(IntPtr tableFilterPointer, byte[] tableFilterByteArray)
    {
        DllImportDelegate<Str_2_TableFilterSQLDelegate>("DBL_Str_2_TableFilter")(tableFilterPointer, tableFilterByteArray);
    }

    /// <summary>
    /// The destination pointer comes first, then the time text bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_TimeNativeDelegate(IntPtr timePointer, byte[] timeByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Str_2_TimeSQLDelegate(IntPtr timePointer, byte[] timeByteArray);
    internal static void Str_2_TimeNative(IntPtr timePointer, byte[] timeByteArray)
    {
        DllImportDelegate<Str_2_TimeNativeDelegate>("DBL_Str_2_Time")(timePointer, timeByteArray);
    }
    internal static void Str_2_TimeSQL(IntPtr timePointer, byte[] timeByteArray)
    {
        DllImportDelegate<Str_2_TimeSQLDelegate>("DBL_Str_2_Time")(timePointer, timeByteArray);
    }

    /// <summary>
    /// Takes two byte arrays and returns an int; neither array carries a length argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int Str_Compare_DatabaseNativeDelegate(byte[] leftStringByteArray, byte[] rightStringByteArray);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int Str_Compare_DatabaseSQLDelegate(byte[] leftStringByteArray, byte[] rightStringByteArray);
    internal static int Str_Compare_DatabaseNative(byte[] leftStringByteArray, byte[] rightStringByteArray)
    {
        return DllImportDelegate<Str_Compare_DatabaseNativeDelegate>("DBL_Str_Compare_Database")
            (leftStringByteArray, rightStringByteArray);
    }
    internal static int Str_Compare_DatabaseSQL(byte[] leftStringByteArray, byte[] rightStringByteArray)
    {
        return DllImportDelegate<Str_Compare_DatabaseSQLDelegate>("DBL_Str_Compare_Database")
            (leftStringByteArray, rightStringByteArray);
    }

    /// <summary>
    /// Returns an IntPtr for the table handle without converting it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr TableCaptionNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr TableCaptionSQLDelegate(int tableHandle);
    internal static IntPtr TableCaptionNative(int tableHandle)
    {
        return DllImportDelegate<TableCaptionNativeDelegate>("DBL_TableCaption")(tableHandle);
    }
    internal static IntPtr TableCaptionSQL(int tableHandle)
    {
        return DllImportDelegate<TableCaptionSQLDelegate>("DBL_TableCaption")(tableHandle);
    }

    /// <summary>
    /// Takes a table handle named sourceTable and returns an int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int TableDupNativeDelegate(int sourceTable);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int TableDupSQLDelegate(int sourceTable);
    internal static int TableDupNative(int sourceTable)
    {
        return DllImportDelegate<TableDupNativeDelegate>("DBL_TableDup")(sourceTable);
    }
    internal static int TableDupSQL(int sourceTable)
    {
        return DllImportDelegate<TableDupSQLDelegate>("DBL_TableDup")(sourceTable);
    }

    /// <summary>
    /// Destination buffer, Int16 size and a pointer to the filter value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void TableFilter_2_StrNativeDelegate(byte[] tableFilterByteArray, Int16 tableFilterByteArraySize, IntPtr tableFilterPointer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void TableFilter_2_StrSQLDelegate(byte[] tableFilterByteArray, Int16 tableFilterByteArraySize, IntPtr tableFilterPointer);
    internal static void TableFilter_2_StrNative(byte[] tableFilterByteArray, Int16 tableFilterByteArraySize, IntPtr tableFilterPointer)
    {
        DllImportDelegate<TableFilter_2_StrNativeDelegate>("DBL_TableFilter_2_Str")(tableFilterByteArray, tableFilterByteArraySize, tableFilterPointer);
    }
    internal static void TableFilter_2_StrSQL(byte[] tableFilterByteArray, Int16 tableFilterByteArraySize, IntPtr tableFilterPointer)
    {
        DllImportDelegate<TableFilter_2_StrSQLDelegate>("DBL_TableFilter_2_Str")(tableFilterByteArray, tableFilterByteArraySize, tableFilterPointer);
    }

    /// <summary>
    /// Returns a uint computed from two table handles.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint TableIsSameNativeDelegate(int tableOne, int tableTwo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint TableIsSameSQLDelegate(int tableOne, int tableTwo);
    internal static uint TableIsSameNative(int tableOne, int tableTwo)
    {
        return DllImportDelegate<TableIsSameNativeDelegate>("DBL_TableIsSame")(tableOne, tableTwo);
    }
    internal static uint TableIsSameSQL(int tableOne, int tableTwo)
    {
        return DllImportDelegate<TableIsSameSQLDelegate>("DBL_TableIsSame")(tableOne, tableTwo);
    }

    /// <summary>
    /// Returns an IntPtr for the table handle; the caller reads the text.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr TableNameNativeDelegate(int tableHandle);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr TableNameSQLDelegate(int tableHandle);
    internal static IntPtr TableNameNative(int tableHandle)
    {
        return DllImportDelegate<TableNameNativeDelegate>("DBL_TableName")(tableHandle);
    }
    internal static IntPtr TableNameSQL(int tableHandle)
    {
        return DllImportDelegate<TableNameSQLDelegate>("DBL_TableName")(tableHandle);
    }

    /// <summary>
    /// The reverse lookup: a name as raw bytes returns an int table number.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int TableNoNativeDelegate(byte[] tableName);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int TableNoSQLDelegate(byte[] tableName);
    internal static int TableNoNative(byte[] tableName)
    {
        return DllImportDelegate<TableNoNativeDelegate>("DBL_TableNo")(tableName);
    }
    internal static int TableNoSQL(byte[] tableName)
    {
        return DllImportDelegate<TableNoSQLDelegate>("DBL_TableNo")(tableName);
    }

    /// <summary>
    /// objectNo is a plain int and the uint result is returned unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint TestSysPermissionNativeDelegate(int objectNo);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate uint TestSysPermissionSQLDelegate(int objectNo);
    internal static uint TestSysPermissionNative(int objectNo)
    {
        return DllImportDelegate<TestSysPermissionNativeDelegate>("DBL_TestSysPermission")(objectNo);
    }
    internal static uint TestSysPermissionSQL(int objectNo)
    {
        return DllImportDelegate<TestSysPermissionSQLDelegate>("DBL_TestSysPermission")(objectNo);
    }

    /// <summary>
    /// Takes four destination pointers, then the time as a uint by value last.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Time_2_HMSTNativeDelegate(IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr thousandthsPointer, uint time);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Time_2_HMSTSQLDelegate(IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr thousandthsPointer, uint time);
    internal static void Time_2_HMSTNative(IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr thousandthsPointer, uint time)
    {
        DllImportDelegate<Time_2_HMSTNativeDelegate>("DBL_Time_2_HMST")(hourPointer, minutePointer, secondPointer, thousandthsPointer, time);
    }
    internal static void Time_2_HMSTSQL(IntPtr hourPointer, IntPtr minutePointer, IntPtr secondPointer, IntPtr thousandthsPointer, uint time)
    {
        DllImportDelegate<Time_2_HMSTSQLDelegate>("DBL_Time_2_HMST")(hourPointer, minutePointer, secondPointer, thousandthsPointer, time);
    }

    /// <summary>
    /// The time value is a uint by value, as in Date_2_Str, after the buffer and its Int16 size.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Time_2_StrNativeDelegate(byte[] timeByteArray, Int16 timeByteArraySize, uint time);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void Time_2_StrSQLDelegate(byte[] timeByteArray, Int16 timeByteArraySize, uint time);
    internal static void Time_2_StrNative(byte[] timeByteArray, Int16 timeByteArraySize, uint time)
    {
        DllImportDelegate<Time_2_StrNativeDelegate>("DBL_Time_2_Str")(timeByteArray, timeByteArraySize, time);
    }
    internal static void Time_2_StrSQL(byte[] timeByteArray, Int16 timeByteArraySize, uint time)
    {
        DllImportDelegate<Time_2_StrSQLDelegate>("DBL_Time_2_Str")(timeByteArray, timeByteArraySize, time);
    }

    /// <summary>
    /// codeUnitID is a plain int and nothing is returned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void UseCodeUnitsPermissionsNativeDelegate(int codeUnitID);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void UseCodeUnitsPermissionsSQLDelegate(int codeUnitID);
    internal static void UseCodeUnitsPermissionsNative(int codeUnitID)
    {
        DllImportDelegate<UseCodeUnitsPermissionsNativeDelegate>("DBL_UseCodeUnitsPermissions")(codeUnitID);
    }
    internal static void UseCodeUnitsPermissionsSQL(int codeUnitID)
    {
        DllImportDelegate<UseCodeUnitsPermissionsSQLDelegate>("DBL_UseCodeUnitsPermissions")(codeUnitID);
    }

    /// <summary>
    /// Returns the export's int with no arguments.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int UserCountNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int UserCountSQLDelegate();
    internal static int UserCountNative()
    {
        return DllImportDelegate<UserCountNativeDelegate>("DBL_UserCount")();
    }
    internal static int UserCountSQL()
    {
        return DllImportDelegate<UserCountSQLDelegate>("DBL_UserCount")();
    }

    /// <summary>
    /// Returns an IntPtr with no arguments; the caller converts it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr UserIDNativeDelegate();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr UserIDSQLDelegate();
    internal static IntPtr UserIDNative()
    {
        return DllImportDelegate<UserIDNativeDelegate>("DBL_UserID")();
    }
    internal static IntPtr UserIDSQL()
    {
        return DllImportDelegate<UserIDSQLDelegate>("DBL_UserID")();
    }

    /// <summary>
    /// The reverse of Datetime_2_YMDHMST: the destination pointer comes first, then seven ints by
    /// value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMDHMST_2_DatetimeNativeDelegate(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMDHMST_2_DatetimeSQLDelegate(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction);
    internal static void YMDHMST_2_DatetimeNative(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction)
    {
        DllImportDelegate<YMDHMST_2_DatetimeNativeDelegate>("DBL_YMDHMST_2_Datetime")(dateTimePointer, year, month, day, hour, minute, second, fraction);
    }

    /// <summary>
    /// SQL counterpart of YMDHMST_2_DatetimeNative with the same argument order.
    /// </summary>
    internal static void YMDHMST_2_DatetimeSQL(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction)
    {
        DllImportDelegate<YMDHMST_2_DatetimeSQLDelegate>("DBL_YMDHMST_2_Datetime")(dateTimePointer, year, month, day, hour, minute, second, fraction);
    }

    /// <summary>
    /// Adds a trailing uint utcTime to the YMDHMST_2_Datetime layout.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMDHMST_2_Datetime_ExNativeDelegate(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction, uint utcTime);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMDHMST_2_Datetime_ExSQLDelegate(IntPtr dateTimePointer, int year, int month, int day, int hour, int minute, int second, int fraction, uint utcTime);
    internal static void YMDHMST_2_Datetime_ExNative(IntPtr dateTimePointer, int year, int month, int day, int hour,
        int minute, int second, int fraction, uint utcTime)
    {
        DllImportDelegate<YMDHMST_2_Datetime_ExNativeDelegate>("DBL_YMDHMST_2_Datetime_Ex")
        (dateTimePointer, year, month, day, hour, minute, second, fraction, utcTime);
    }
    internal static void YMDHMST_2_Datetime_ExSQL(IntPtr dateTimePointer, int year, int month, int day, int hour,
        int minute, int second, int fraction, uint utcTime)
    {
        DllImportDelegate<YMDHMST_2_Datetime_ExSQLDelegate>("DBL_YMDHMST_2_Datetime_Ex")
        (dateTimePointer, year, month, day, hour, minute, second, fraction, utcTime);
    }

    /// <summary>
    /// The reverse of Date_2_YMD: a destination pointer, three ints, then closingDate as a uint by
    /// value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMD_2_DateNativeDelegate(IntPtr datePointer, int year, int month, int day, uint closingDate);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void YMD_2_DateSQLDelegate(IntPtr datePointer, int year, int month, int day, uint closingDate);
    internal static void YMD_2_DateNative(IntPtr datePointer, int year, int month, int day, uint closingDate)
    {
        DllImportDelegate<YMD_2_DateNativeDelegate>("DBL_YMD_2_Date")(datePointer, year, month, day, closingDate);
    }
    internal static void YMD_2_DateSQL(IntPtr datePointer, int year, int month, int day, uint closingDate)
    {
        DllImportDelegate<YMD_2_DateSQLDelegate>("DBL_YMD_2_Date")(datePointer, year, month, day, closingDate);
    }
}
