namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

/// <summary>
/// Указывает тип элементов шаблона <br/>
/// <see cref="DocumentBlockType"/> -> документация
/// </summary>
public enum DocumentBlockType
{
    /// <remarks>
    /// корневой элемент шаблона Rpthtml, шаблон должен содержать один корневой элемент <br/>
    /// задает полный <see cref="RpthtmlTemplate"/>, включающий метаситуацию, заголовок, тело, подвал.
    /// </remarks>
    Root,
    
    /// <remarks>
    /// тэг, описывающий мета-информацию о шаблоне формата Rpthtml, может содержать один или более артибутов <br/>
    /// задает метаситуацию <see cref="RpthtmlMetaInfo"/>
    /// </remarks>
    Meta,
    
    /// <remarks>
    /// элемент <see cref="HeaderParser"/> тэг верхнего колонтитула шаблона, может содержать в себе другие элементы подса <br/>
    /// задает бегущий заголовок <see cref="HeaderTemplateBlock"/>
    /// </remarks>
   Header,
   
   /// <remarks> 
   /// элемент <see cref="TemplateParser"/> задает основное содержимое шаблона, может содержать в себе другие элементы <br/>
   /// задает тело отчета <see cref="TemplateBodyBlock"/>
   /// </remarks>
    Body,
   
   /// <remarks>
   /// элемент <see cref="FooterParser"/> тэг нижнего колонтитула шаблона, может содержать в себе другие элементы <br/>
   /// задает бегущую информацию в конце страницы <see cref="HeaderTemplateBlock"/>
   /// </remarks>
    Footer,
   
   /// <summary>
   /// объекты, прописанные в файле отчета, выходят за пределы заданного пользователем печатного поля, <br/>
   /// то они будут считываться и записываться в файл до сформировавшегося печатного поля.  <br/>
   /// Такие объекты, если они не требуются для замены полей данных и изображений, кладут в <br/>
   /// специальный раздел шаблона
   /// </summary>
   AbsoluteElement
}
