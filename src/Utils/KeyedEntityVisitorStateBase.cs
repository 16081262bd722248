using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.Storage;
using System;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Utils
{
    /// <summary>
    /// Базовый класс состояния обхода цепочки связанных записей.
    /// </summary>
    public abstract class KeyedEntityVisitorStateBase
    {
        /// <summary>
        /// Поле печатной формы.
        /// </summary>
        public DataTreeComponent Field { get; set; }

        /// <summary>
        /// Список сущностей, пройденных в результате обхода.
        /// </summary>
        public List<IKeyedEntity> CurrentVisitationTree { get; init; } = new List<IKeyedEntity>();

        /// <summary>
        /// Создает новый экземпляр состояния обхода.
        /// </summary>
        /// <param name="field">Поле печатной формы.</param>
        /// <exception cref="ArgumentNullException">Выбрасывается, когда field равно null.</exception>
        public KeyedEntityVisitorStateBase(DataTreeComponent field)
        {
            // A state always holds a field: a null one fails here at construction rather than
            // later during the walk.
            Field = field ?? throw new ArgumentNullException(nameof(field));
        }
    }
}
