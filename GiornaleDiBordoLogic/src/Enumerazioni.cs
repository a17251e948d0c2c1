namespace GiornaleBordoWinServ
{
    /// <summary>
    /// Canale satellitare di un flusso (colonna TIPO_TRASPORTO di FLUSSI_OUT).
    /// </summary>
    public enum TipoTrasporto
    {
        SATELLITARE_SUPERNET = 1,
        SATELLITARE_THRANE = 2
    }

    /// <summary>
    /// Colonna MOD_INVIO di FLUSSI_OUT.
    /// </summary>
    public enum ModalitaInvio
    {
    }

    /// <summary>
    /// Colonna TIPO_MSG di FLUSSI_OUT: elneTo scrive 1 per le dichiarazioni e 2 per le etichette.
    /// </summary>
    public enum TipoMessaggio
    {
    }

    /// <summary>
    /// Tipi di messaggio del protocollo SuperNet.
    /// </summary>
    public enum messageType
    {
        richiestaDiSincronizzazione,
        BSrispostaAllaRichiestaDiSincronizzazione,
        richiestaDatiDiPosizione,
        BPdatiDiPosizione,
        messaggioPerCentroPesca,
        LAlocalAcknowledge,
        RAremoteAcknowledge,
        richMsgDaCentroPescaORemoteAckFromLes,
        BTmessaggioDalCentroPesca,
        logbookAcknowledge
    }

    /// <summary>
    /// Stato del messaggio in invio attraverso il SuperNet.
    /// </summary>
    public enum messageStatus
    {
        noMessage,
        prontoPerInvio,
        inviato,
        ricevutoLA,
        ricevutoRA
    }

    /// <summary>
    /// Stati di una riga del log di trasmissione dell'antenna Thrane.
    /// </summary>
    public enum ThraneMessageStatus
    {
        waiting,
        sending,
        pending,
        notdelv,
        acknowl,
        conreq,
        deliver,
        reject,
        cleared,
        failed,
        noinfo
    }

    /// <summary>
    /// Fasi della trasmissione attraverso l'antenna Thrane.
    /// </summary>
    public enum ServiceTrasmissionStatus
    {
        notransmission,
        mustInitiateTransmission,
        sending,
        sendingverify
    }
}
