/*
 * Declares a common base type and five payload classes that hold plain data in public fields and
 * have no behaviour beyond empty constructors. CommandsDTO and InvokeMethodDTO each start with an
 * empty untyped ArrayList, so those lists are not null on a fresh instance. Every string field
 * starts null until something assigns it.
 */
namespace SellaNex.Assets.Applications.DomainComponents
{
    public class TelveFenDTO
    {
        #region Constructor

        public TelveFenDTO()
        {

        }
        #endregion
    }

    public class CommandsDTO : TelveFenDTO
    {
        #region Public Fields

        /// <summary>
        /// The untyped list accepts any object, so code that reads it must cast each element
        /// itself.
        /// </summary>
        public System.Collections.ArrayList Commands = new System.Collections.ArrayList();

        #endregion

        #region Constructor

        public CommandsDTO()
        {

        }
        #endregion
    }


    public class RaiseTriggerDTO : TelveFenDTO
    {
        #region Public Fields

        public string TriggerName;

        public string TriggerParameter1;
        public string TriggerParameter2;
        public string TriggerParameter3;
        public string TriggerParameter4;
        public string TriggerParameter5;
        #endregion

        #region Constructor

        public RaiseTriggerDTO()
        {

        }
        #endregion
    }

    public class InvokeMethodDTO : TelveFenDTO
    {
        #region Public Fields

        public string MethodName;
        /// <summary>
        /// The list type does not restrict elements to MethodArgumentDTO, so any object can be
        /// added here.
        /// </summary>
        public System.Collections.ArrayList MethodArguments = new System.Collections.ArrayList();

        #endregion

        #region Constructor

        public InvokeMethodDTO()
        {

        }
        #endregion
    }

    public class MethodArgumentDTO : TelveFenDTO
    {
        #region Public Fields

        public string ArgumentName;
        public string ArgumentValue;

        #endregion

        #region Constructor

        public MethodArgumentDTO()
        {

        }
        #endregion
    }


    public class SetPropertyDTO : TelveFenDTO
    {
        #region Public Fields

        public string PropertyName;
        public string PropertyValue;

        #endregion

        #region Constructor

        public SetPropertyDTO()
        {

        }
        #endregion
    }
}
