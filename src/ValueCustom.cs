/*
 * Wraps a value so listeners hear of changes made through SetValue.
 */
using UnityEngine;

public class ValueCustom<T>
{
    [SerializeField]
    public T value;

    [SerializeField]
    public void SetValue(T newValue)
    {
        // Assigning the value field directly skips the notification.
        value = newValue;
        if (OnChangeValue != null)
        {
            OnChangeValue(value);
        }
    }

    ~ValueCustom()
    {
    }

    public delegate void ChangeValue(T newValue);
    public ChangeValue OnChangeValue;
}
