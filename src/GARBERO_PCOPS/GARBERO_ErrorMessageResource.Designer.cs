namespace GalroTec.GARBERO_PCOPS {
    /// <summary>
    ///   یک کلاس ریسورس محصور (strongly typed) برای جستجوی رشته های محلی سازی شده و غیره در نظر گرفته شده است.
    /// </summary>
    // این کلاس با کلاس StronglyTypedResourceBuilder
    // به صورت خودکار تولید شده است نام فایل .resx به پایان زیر اضافه شده  .resources
    // با ابزاری مانند Resource Generator.exe همراه بود
    // برای اضافه کردن یا حذف یک عضو، فایل .resx خود را ویرایش کرده و سپس
    // بدون همراه بودن ابزار مقصود باید ابزار مجددا مربوط به این عمل اجرا گردد .ResX
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class GARBERO_ErrorMessageResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GARBERO_ErrorMessageResource() {
        }
        
        /// <summary>
        ///   بازگرداندن نمونه ResourceManager که در حال استفاده توسط این کلاس است.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalroTec.GARBERO_PCOPS.GARBERO_ErrorMessageResource", typeof(GARBERO_ErrorMessageResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   برای یک جستجوی منبع محصور (strongly typed) با استفاده از این کلاس تمام زبانها استفاده می شود CurrentUICulture بازگرداندن، باز تنظیم، تغییر ویژگی
        ///   Thread.CurrentThread بازگرداندن باز تنظیم کردن ویژگی ریسورس براساس زبان جاری
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string _00 {
            get {
                return ResourceManager.GetString("00", resourceCulture);
            }
        }
        
        public static string _01 {
            get {
                return ResourceManager.GetString("01", resourceCulture);
            }
        }
        
        public static string _02 {
            get {
                return ResourceManager.GetString("02", resourceCulture);
            }
        }
        
        public static string _03 {
            get {
                return ResourceManager.GetString("03", resourceCulture);
            }
        }
        
        public static string _04 {
            get {
                return ResourceManager.GetString("04", resourceCulture);
            }
        }
        
        public static string _05 {
            get {
                return ResourceManager.GetString("05", resourceCulture);
            }
        }
        
        public static string _06 {
            get {
                return ResourceManager.GetString("06", resourceCulture);
            }
        }
        
        public static string _07 {
            get {
                return ResourceManager.GetString("07", resourceCulture);
            }
        }
        
        public static string _08 {
            get {
                return ResourceManager.GetString("08", resourceCulture);
            }
        }
        
        public static string _09 {
            get {
                return ResourceManager.GetString("09", resourceCulture);
            }
        }
        
        public static string _10 {
            get {
                return ResourceManager.GetString("10", resourceCulture);
            }
        }
        
        public static string _11 {
            get {
                return ResourceManager.GetString("11", resourceCulture);
            }
        }
        
        public static string _12 {
            get {
                return ResourceManager.GetString("12", resourceCulture);
            }
        }
        
        public static string _13 {
            get {
                return ResourceManager.GetString("13", resourceCulture);
            }
        }
        
        public static string _14 {
            get {
                return ResourceManager.GetString("14", resourceCulture);
            }
        }
        
        public static string _15 {
            get {
                return ResourceManager.GetString("15", resourceCulture);
            }
        }
        
        public static string _16 {
            get {
                return ResourceManager.GetString("16", resourceCulture);
            }
        }
        
        public static string _17 {
            get {
                return ResourceManager.GetString("17", resourceCulture);
            }
        }
        
        public static string _18 {
            get {
                return ResourceManager.GetString("18", resourceCulture);
            }
        }
        
        public static string _19 {
            get {
                return ResourceManager.GetString("19", resourceCulture);
            }
        }
        
        public static string _20 {
            get {
                return ResourceManager.GetString("20", resourceCulture);
            }
        }
        
        public static string _21 {
            get {
                return ResourceManager.GetString("21", resourceCulture);
            }
        }
        
        public static string _22 {
            get {
                return ResourceManager.GetString("22", resourceCulture);
            }
        }
        
        public static string _23 {
            get {
                return ResourceManager.GetString("23", resourceCulture);
            }
        }
        
        public static string _24 {
            get {
                return ResourceManager.GetString("24", resourceCulture);
            }
        }
        
        public static string _25 {
            get {
                return ResourceManager.GetString("25", resourceCulture);
            }
        }
        
        public static string _26 {
            get {
                return ResourceManager.GetString("26", resourceCulture);
            }
        }
        
        public static string _27 {
            get {
                return ResourceManager.GetString("27", resourceCulture);
            }
        }
        
        public static string _28 {
            get {
                return ResourceManager.GetString("28", resourceCulture);
            }
        }
        
        public static string _29 {
            get {
                return ResourceManager.GetString("29", resourceCulture);
            }
        }
        
        public static string _30 {
            get {
                return ResourceManager.GetString("30", resourceCulture);
            }
        }
        
        public static string _31 {
            get {
                return ResourceManager.GetString("31", resourceCulture);
            }
        }
        
        public static string _32 {
            get {
                return ResourceManager.GetString("32", resourceCulture);
            }
        }
        
        public static string _33 {
            get {
                return ResourceManager.GetString("33", resourceCulture);
            }
        }
        
        public static string _34 {
            get {
                return ResourceManager.GetString("34", resourceCulture);
            }
        }
        
        public static string _35 {
            get {
                return ResourceManager.GetString("35", resourceCulture);
            }
        }
        
        public static string _36 {
            get {
                return ResourceManager.GetString("36", resourceCulture);
            }
        }
        
        public static string _37 {
            get {
                return ResourceManager.GetString("37", resourceCulture);
            }
        }
        
        public static string _38 {
            get {
                return ResourceManager.GetString("38", resourceCulture);
            }
        }
        
        public static string _39 {
            get {
                return ResourceManager.GetString("39", resourceCulture);
            }
        }
        
        public static string _40 {
            get {
                return ResourceManager.GetString("40", resourceCulture);
            }
        }
        
        public static string _41 {
            get {
                return ResourceManager.GetString("41", resourceCulture);
            }
        }
        
        public static string _42 {
            get {
                return ResourceManager.GetString("42", resourceCulture);
            }
        }
        
        public static string _43 {
            get {
                return ResourceManager.GetString("43", resourceCulture);
            }
        }
        
        public static string _44 {
            get {
                return ResourceManager.GetString("44", resourceCulture);
            }
        }
        
        public static string _51 {
            get {
                return ResourceManager.GetString("51", resourceCulture);
            }
        }
        
        public static string _52 {
            get {
                return ResourceManager.GetString("52", resourceCulture);
            }
        }
        
        public static string _53 {
            get {
                return ResourceManager.GetString("53", resourceCulture);
            }
        }
        
        public static string _54 {
            get {
                return ResourceManager.GetString("54", resourceCulture);
            }
        }
        
        public static string _55 {
            get {
                return ResourceManager.GetString("55", resourceCulture);
            }
        }
        
        public static string _56 {
            get {
                return ResourceManager.GetString("56", resourceCulture);
            }
        }
        
        public static string _57 {
            get {
                return ResourceManager.GetString("57", resourceCulture);
            }
        }
        
        public static string _58 {
            get {
                return ResourceManager.GetString("58", resourceCulture);
            }
        }
        
        public static string _59 {
            get {
                return ResourceManager.GetString("59", resourceCulture);
            }
        }
        
        public static string _60 {
            get {
                return ResourceManager.GetString("60", resourceCulture);
            }
        }
        
        public static string _61 {
            get {
                return ResourceManager.GetString("61", resourceCulture);
            }
        }
        
        public static string _62 {
            get {
                return ResourceManager.GetString("62", resourceCulture);
            }
        }
        
        public static string _63 {
            get {
                return ResourceManager.GetString("63", resourceCulture);
            }
        }
        
        public static string _64 {
            get {
                return ResourceManager.GetString("64", resourceCulture);
            }
        }
        
        public static string _65 {
            get {
                return ResourceManager.GetString("65", resourceCulture);
            }
        }
        
        public static string _651 {
            get {
                return ResourceManager.GetString("651", resourceCulture);
            }
        }
        
        public static string _66 {
            get {
                return ResourceManager.GetString("66", resourceCulture);
            }
        }
        
        public static string _67 {
            get {
                return ResourceManager.GetString("67", resourceCulture);
            }
        }
        
        public static string _68 {
            get {
                return ResourceManager.GetString("68", resourceCulture);
            }
        }
        
        public static string _75 {
            get {
                return ResourceManager.GetString("75", resourceCulture);
            }
        }
        
        public static string _90 {
            get {
                return ResourceManager.GetString("90", resourceCulture);
            }
        }
        
        public static string _91 {
            get {
                return ResourceManager.GetString("91", resourceCulture);
            }
        }
        
        public static string _92 {
            get {
                return ResourceManager.GetString("92", resourceCulture);
            }
        }
        
        public static string _93 {
            get {
                return ResourceManager.GetString("93", resourceCulture);
            }
        }
        
        public static string _94 {
            get {
                return ResourceManager.GetString("94", resourceCulture);
            }
        }
        
        public static string _95 {
            get {
                return ResourceManager.GetString("95", resourceCulture);
            }
        }
        
        public static string _96 {
            get {
                return ResourceManager.GetString("96", resourceCulture);
            }
        }
        
        public static string _97 {
            get {
                return ResourceManager.GetString("97", resourceCulture);
            }
        }
        
        public static string _98 {
            get {
                return ResourceManager.GetString("98", resourceCulture);
            }
        }
        
        public static string _99 {
            get {
                return ResourceManager.GetString("99", resourceCulture);
            }
        }
    }
}
