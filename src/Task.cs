/// <summary>
/// Parameterless void delegate; any matching method or lambda can be stored in it and invoked.
/// </summary>
public delegate void Task();
