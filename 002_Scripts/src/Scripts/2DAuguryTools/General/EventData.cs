namespace RalteNex
{
    /// <summary>
    /// Plain pair of values. Being a struct, copies are independent.
    /// </summary>
    public struct EventData<T0, T1> {
        public T0 t0;
        public T1 t1;
    }
}
