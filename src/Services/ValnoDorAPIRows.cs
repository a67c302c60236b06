namespace ChatPointX.Services
{
    /// <summary>
    /// Request bodies of the directory look-up and the preloads: values in order as p1, p2, ….
    /// </summary>
    public class dynamic_row<T1> : ChatPointX.Models.Request<T1>
    {
        public dynamic_row(T1 p1) : base(p1) { }
    }
    public class dynamic_row<T1, T2> : ChatPointX.Models.Request<T1, T2>
    {
        public dynamic_row(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class group_row<T1> : ChatPointX.Models.Request<T1>
    {
        public group_row(T1 p1) : base(p1) { }
    }
    public class row<T1> : ChatPointX.Models.Request<T1>
    {
        public row(T1 p1) : base(p1) { }
    }
    public class user_row<T1> : ChatPointX.Models.Request<T1>
    {
        public user_row(T1 p1) : base(p1) { }
    }
}
