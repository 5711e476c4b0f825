/*
 * Declares event handler signatures for station and server events; only ImageReceivedEvent has its
 * own argument type, and the others take plain EventArgs.
 */
using System;

namespace BrileDor.Inspector
{
    public delegate void ImageReceivedEvent(object sender, StationFavIconEventArgs e);

    public delegate void NameChangedEvent(object sender, EventArgs e);

    public delegate void OnListenerUpdate(object sender, EventArgs e);

    public delegate void OnMetaUpdate(object sender, EventArgs e);

    public delegate void OnVUUpdate(object sender, EventArgs e);

    public delegate void ServerChangedEvent(object sender, EventArgs e);
}
