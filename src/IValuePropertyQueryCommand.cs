namespace Braveren.AppFramework
{
    ///<summary>
    ///<para>
    /// IValuePropertyQueryCommand is a base interface for all QueryCommand users in the entire project.
    /// Its main purpose is the query command parameter retrieving. If someone wants to know at any location
    /// any valueproperty parameters had changed, the system allows to call 'QueryCommand' on 'ValuePropertyQueryCommandBaseParameter'
    /// to deliver the appropriate information and delegate the context to the others responsible for taking action. Classes which want
    /// to execute query command inherit this interface.
    /// </para>
    ///</summary>
    public interface IValuePropertyQueryCommand:IPublicInterface
    {
        ///<summary>
        ///Query command for on event query command.Classes which want to execute query command inherit this method
        ///</summary>
        void QueryCommand(ValuePropertyQueryCommandBaseParameter p);
    }
}
