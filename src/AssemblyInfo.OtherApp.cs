using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;

// Android 應用程式的一般資訊會由下列的屬性集控制。變更
// 這些屬性的值即可修改與應用程式關聯的資訊。
[assembly: AssemblyTitle("ChatBelriVik.Android")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright ©  2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// 將 ComVisible 設定為 false，讓這組件中的類型
// 對 COM 元件而言，均為不可見的類型。如果您需要存取此組件中
// 的類型，請設定該類型的 ComVisible 屬性
// 至 true。
[assembly: ComVisible(false)]

// 組件的版本資訊是由下列四個值所組成:
//
//      主要版本
//      次要版本 
//      組建編號
//      修訂
//
[assembly: AssemblyVersion("3.15.6.0")]
[assembly: AssemblyFileVersion("3.15.6.0")]

[assembly: Application(
    Icon = "@mipmap/ic_launcher",
    RoundIcon = "@mipmap/ic_launcher_round"
)]

[assembly: UsesPermission(Name = "android.permission.INTERNET")]
[assembly: UsesPermission(Name = "android.permission.ACCESS_NETWORK_STATE")]
[assembly: UsesPermission(Name = "android.permission.CAMERA")]
[assembly: UsesPermission(Name = "android.permission.WRITE_EXTERNAL_STORAGE")]
[assembly: UsesPermission(Name = "android.permission.READ_EXTERNAL_STORAGE")]
[assembly: UsesPermission(Name = "android.permission.READ_PHONE_STATE")]
[assembly: UsesPermission(Name = "android.permission.VIBRATE")]
// Photo Permissions
[assembly: UsesPermission(Name = Manifest.Permission.ReadExternalStorage, MaxSdkVersion = (int)BuildVersionCodes.Pie)]
[assembly: UsesPermission(Name = "android.permission.READ_MEDIA_IMAGES")]
