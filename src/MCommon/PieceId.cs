namespace MCommon
{
    /// <summary>
    /// Piece letters; ToString() gives the letter, uppercase for red. Revealed: R rook, H horse,
    /// E elephant, A advisor, K king, C cannon, P pawn. Face-down: Q I F B D M, each moving as the
    /// piece whose start square it holds (Q rook, I horse, F elephant, B advisor, D cannon, M pawn).
    /// </summary>
    public enum PieceId { R, H, E, A, K, C, P, Q, I, F, B, D, M }
}
