/*
 * Sample class whose members show naming styles for constants, fields, events, properties and
 * methods; none has behaviour: MyComplexProperty always returns ANY_CONSTANT_FIELD (0), and its
 * setter discards the value.
 */
using System;

public class NamingConvention
{
    private const int ANY_CONSTANT_FIELD = 0;

    public int myPublicField;
    private int myPrivateField_;

    public NamingConvention()
    {
        bool conditionFlag = false;

        conditionFlag = false;
    }

    public event EventHandler<EventArgs> SomethingHappend;
    public event EventHandler<EventArgs> Completed;
    public event EventHandler<EventArgs> SomethingHappening;

    public int MyComplexProperty
    {
        get
        {
            return ANY_CONSTANT_FIELD;
        }
        set
        {
        }
    }

    public int MySimpleProperty
    {
        get;
        private set;
    }

    public void MyMethod()
    {
    }
}
