namespace beltatra.Usr.Properties {
   /// <summary>
   ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
   /// </summary>
   // Этот класс создан автоматически классом StronglyTypedResourceBuilder
   // с помощью такого средства, как ResGen или Visual Studio.
   // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
   // с параметром /str или перестройте свой проект VS.
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   internal class Resource_en {
      
     private static global::System.Resources.ResourceManager resourceMan;
      
      private static global::System.Globalization.CultureInfo resourceCulture;
      
      [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      internal Resource_en() {
      }
      
      /// <summary>
      ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      internal static global::System.Resources.ResourceManager ResourceManager {
         get {
            if ((resourceMan == null)) {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("beltatra.Usr.Properties.Resource.en", typeof(Resource_en).Assembly);
               resourceMan = temp;
            }
            return resourceMan;
         }
      }
      
      /// <summary>
      ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
      ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      internal static global::System.Globalization.CultureInfo Culture {
         get {
            return resourceCulture;
         }
         set {
            resourceCulture = value;
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Ok.
      /// </summary>
      internal static string beltatraUsrAccessCheckingSuccess {
         get {
            return ResourceManager.GetString("beltatraUsrAccessCheckingSuccess", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на спфс-0020.
      /// </summary>
      internal static string beltatraUsrCheckingUserAccount {
         get {
            return ResourceManager.GetString("beltatraUsrCheckingUserAccount", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Ошибки.
      /// </summary>
      internal static string beltatraUsrErrorReportString {
         get {
            return ResourceManager.GetString("beltatraUsrErrorReportString", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Проверка доступа к папкам.
      /// </summary>
      internal static string beltatraUsrFolderAccessChecks {
         get {
            return ResourceManager.GetString("beltatraUsrFolderAccessChecks", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на не удалось проверить доступ к папке «{0}»: {1}.
      /// </summary>
      internal static string beltatraUsrFolderAccessFailedException {
         get {
            return ResourceManager.GetString("beltatraUsrFolderAccessFailedException", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на УЗ спфс-0010 «администраторы СПФС» не входит в группу «Kbradm».
      /// </summary>
      internal static string beltatraUsrKbradmGroupEntrance {
         get {
            return ResourceManager.GetString("beltatraUsrKbradmGroupEntrance", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Все проверки доступа к папкам успешно выполнены.
      /// </summary>
      internal static string beltatraUsrSuccessReportString {
         get {
            return ResourceManager.GetString("beltatraUsrSuccessReportString", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Пользователи системы отсутствуют.
      /// </summary>
      internal static string beltatraUsrUserListIsEmtyException {
         get {
            return ResourceManager.GetString("beltatraUsrUserListIsEmtyException", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Учётная запись пользователя «{0}» повреждена.
      /// </summary>
      internal static string beltatraUsrUserListViolationException {
         get {
            return ResourceManager.GetString("beltatraUsrUserListViolationException", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Настройки пользователя.
      /// </summary>
      internal static string beltatraUsrUserOptionsLoadWarning {
         get {
            return ResourceManager.GetString("beltatraUsrUserOptionsLoadWarning", resourceCulture);
         }
      }
      
      /// <summary>
      ///   Ищет локализованную строку, похожую на Ошибка при чтении настроек пользователя {0}: {1}.
      /// </summary>
      internal static string beltatraUsrUserOptionsReadError {
         get {
            return ResourceManager.GetString("beltatraUsrUserOptionsReadError", resourceCulture);
         }
      }
   }
}
