namespace Properties
{
   // Этот класс позволяет получать ресурсы с определенной культурой и т.д.
   // Создан автоматически классом StronglyTypedResourceBuilder
   // с помощью такого средства, как ResGen или Visual Studio.
   // Чтобы добавить или удалить член, измените файл.ResX и снова запустите ResGen
   // с параметром /str или перестройте свой проект VS.
   [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
   [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
   internal class Resources
   {

      private static global::System.Resources.ResourceManager resourceMan;

      private static global::System.Globalization.CultureInfo resourceCulture;

      [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
      internal Resources()
      {
      }

      /// <summary>
      ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      internal static global::System.Resources.ResourceManager ResourceManager
      {
         get
         {
            // The instance is created lazily and not under a lock; two threads may each build one,
            // and either result works the same.
            if (object.ReferenceEquals(resourceMan, null))
            {
               global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Properties.Resources", typeof(Resources).Assembly);
               resourceMan = temp;
            }
            return resourceMan;
         }
      }

      /// <summary>
      ///   Переопределяет свойство CurrentUICulture текущего потока для всех
      ///   обращений к ресурсу с помощью этого класса шаблонов.
      /// </summary>
      [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
      internal static global::System.Globalization.CultureInfo Culture
      {
         get
         {
            return resourceCulture;
         }
         set
         {
            resourceCulture = value;
         }
      }

      /// <summary>
      ///   Ищет локализованную строку, похожую на Script to check the database for SharePoint content failed..
      /// </summary>
      internal static string CheckSharepointContentScriptFailedText
      {
         get
         {
            // A null resourceCulture means the thread's current UI culture decides which resource
            // is used.
            return ResourceManager.GetString("CheckSharepointContentScriptFailedText", resourceCulture);
         }
      }
   }
}
