/// <summary>
/// Listener signatures for UKMessenger: a callback with no argument.
/// </summary>
public delegate void UKCallback();

/// <summary>
/// Listener signature for UKMessenger messages that carry one argument.
/// </summary>
public delegate void UKCallback<A>(A a);

/// <summary>
/// Listener signature for UKMessenger messages that carry two arguments.
/// </summary>
public delegate void UKCallback<A, B>(A a, B b);

/// <summary>
/// Listener signature for UKMessenger messages that carry three arguments.
/// </summary>
public delegate void UKCallback<A, B, C>(A a, B b, C c);
