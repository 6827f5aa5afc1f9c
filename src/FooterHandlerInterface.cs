using System;

/// <summary>
/// Per the member comments, Initialize caches once, Setup runs afterwards, and OnHide resets state.
/// </summary>
public interface FooterHandlerInterface
{
    /// <summary>
    /// Used to initialize / cache components once.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Used to configure the object after it has been initialized.
    /// </summary>
    void Setup();

    /// <summary>
    /// When the footer is hiden ( mainly used to show all the gameObjects inside the footer and reset the state )
    /// </summary>
    void OnHide();

    // handle a home click
    void OnHomeClick( object sender, EventArgs e );

    // handle a friend click
    void OnFriendClick( object sender, EventArgs e );

    // handle a customize click
    void OnCustomizeClick( object sender, EventArgs e );

    /// <summary>
    /// Same event handler signature as the other footer clicks.
    /// </summary>
    void OnShopClick( object sender, EventArgs e );
}
