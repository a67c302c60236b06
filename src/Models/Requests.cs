/*
 * Each server call's arguments are packed into an object whose public fields p1 to p9 hold them by
 * position. The generic Request classes differ only in how many values they take: one through six,
 * or nine. Each constructor copies its arguments into the fields in order. Every named class below
 * derives from the Request of matching arity and only forwards its constructor arguments, adding
 * no members, so its type name alone sets it apart. CEmptyRq has no base and no fields.
 */
namespace ChatPointX.Models
{
    /// <summary>
    /// The bodies of the ValnoDor API requests: each request class names its call, and its values
    /// travel in order as p1, p2, ….
    /// </summary>
    public class Request<T1>
    {
        /// <summary>
        /// The fields are named by position only, so nothing here records what a value means.
        /// Callers must pass arguments in the order the call expects.
        /// </summary>
        public T1 p1;

        public Request(T1 p1)
        {
            // Stores the value as given, with no check; a null argument stays null in p1.
            this.p1 = p1;
        }
    }

    /// <summary>
    /// The first constructor argument goes to p1 and the second to p2. The larger arities follow
    /// the same rule.
    /// </summary>
    public class Request<T1, T2>
    {
        public T1 p1;
        public T2 p2;

        public Request(T1 p1, T2 p2)
        {
            this.p1 = p1; this.p2 = p2;
        }
    }

    public class Request<T1, T2, T3>
    {
        public T1 p1;
        public T2 p2;
        public T3 p3;

        public Request(T1 p1, T2 p2, T3 p3)
        {
            this.p1 = p1; this.p2 = p2; this.p3 = p3;
        }
    }

    public class Request<T1, T2, T3, T4>
    {
        public T1 p1;
        public T2 p2;
        public T3 p3;
        public T4 p4;

        public Request(T1 p1, T2 p2, T3 p3, T4 p4)
        {
            this.p1 = p1; this.p2 = p2; this.p3 = p3; this.p4 = p4;
        }
    }

    public class Request<T1, T2, T3, T4, T5>
    {
        public T1 p1;
        public T2 p2;
        public T3 p3;
        public T4 p4;
        public T5 p5;

        public Request(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5)
        {
            this.p1 = p1; this.p2 = p2; this.p3 = p3; this.p4 = p4; this.p5 = p5;
        }
    }

    public class Request<T1, T2, T3, T4, T5, T6>
    {
        public T1 p1;
        public T2 p2;
        public T3 p3;
        public T4 p4;
        public T5 p5;
        public T6 p6;

        public Request(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6)
        {
            this.p1 = p1; this.p2 = p2; this.p3 = p3; this.p4 = p4; this.p5 = p5; this.p6 = p6;
        }
    }

    /// <summary>
    /// Nine values, the largest arity here. No seven- or eight-value Request exists, and CGetFileRq
    /// is the only named class built on this one.
    /// </summary>
    public class Request<T1, T2, T3, T4, T5, T6, T7, T8, T9>
    {
        public T1 p1;
        public T2 p2;
        public T3 p3;
        public T4 p4;
        public T5 p5;
        public T6 p6;
        public T7 p7;
        public T8 p8;
        public T9 p9;

        public Request(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6, T7 p7, T8 p8, T9 p9)
        {
            // Each argument is copied to the field with the same number, with no reordering.
            this.p1 = p1; this.p2 = p2; this.p3 = p3; this.p4 = p4; this.p5 = p5; this.p6 = p6; this.p7 = p7; this.p8 = p8; this.p9 = p9;
        }
    }

    /// <summary>
    /// The type parameters stay open, so each call site picks the value types.
    /// CAllFoldersByParentFolderIdListRq&lt;long, bool&gt; and
    /// CAllFoldersByParentFolderIdListRq&lt;string, string&gt; are distinct closed types with the
    /// same two fields.
    /// </summary>
    public class CAllFoldersByParentFolderIdListRq<T1, T2> : Request<T1, T2>
    {
        public CAllFoldersByParentFolderIdListRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CArchFileActionRq<T1, T2> : Request<T1, T2>
    {
        public CArchFileActionRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CCompanyUser2FAEnableRq<T1, T2> : Request<T1, T2>
    {
        public CCompanyUser2FAEnableRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CCompanyUserChangePasswordRq<T1, T2> : Request<T1, T2>
    {
        public CCompanyUserChangePasswordRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CCompanyUserGetRq<T1> : Request<T1>
    {
        public CCompanyUserGetRq(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// Four values, handed in constructor order to p1 through p4 of the base.
    /// </summary>
    public class CCompanyUserRecoverRq<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CCompanyUserRecoverRq(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    public class CCompanyUserResetRq<T1> : Request<T1>
    {
        public CCompanyUserResetRq(T1 p1) : base(p1) { }
    }
    public class CCompanyUserRq1<T1> : Request<T1>
    {
        public CCompanyUserRq1(T1 p1) : base(p1) { }
    }
    public class CCompanyUserSetPasswordRq<T1, T2> : Request<T1, T2>
    {
        public CCompanyUserSetPasswordRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CCopyFileRq<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CCopyFileRq(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    /// <summary>
    /// Declares no members and derives from no Request, so an instance has no p fields at all. It
    /// is the only class here that carries no values.
    /// </summary>
    public class CEmptyRq
    {
    }
    /// <summary>
    /// A one-value class separate from CKeyConditions&lt;T1&gt;. Both carry a single p1, but they
    /// are unrelated types.
    /// </summary>
    public class CFileKeyConditions<T1> : Request<T1>
    {
        public CFileKeyConditions(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// Six values; CGetFolderRq is the only other named class with this arity.
    /// </summary>
    public class CFileSearchRq<T1, T2, T3, T4, T5, T6> : Request<T1, T2, T3, T4, T5, T6>
    {
        public CFileSearchRq(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6) : base(p1, p2, p3, p4, p5, p6) { }
    }
    public class CGetAllAncestorFoldersRq<T1, T2> : Request<T1, T2>
    {
        public CGetAllAncestorFoldersRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CGetFileRq<T1, T2, T3, T4, T5, T6, T7, T8, T9> : Request<T1, T2, T3, T4, T5, T6, T7, T8, T9>
    {
        public CGetFileRq(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6, T7 p7, T8 p8, T9 p9) : base(p1, p2, p3, p4, p5, p6, p7, p8, p9) { }
    }
    public class CGetFolderRq<T1, T2, T3, T4, T5, T6> : Request<T1, T2, T3, T4, T5, T6>
    {
        public CGetFolderRq(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6) : base(p1, p2, p3, p4, p5, p6) { }
    }
    public class CGetKeywordsMatrixRq<T1> : Request<T1>
    {
        public CGetKeywordsMatrixRq(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// CGetRecycleBinRq is the only named class with five values.
    /// </summary>
    public class CGetRecycleBinRq<T1, T2, T3, T4, T5> : Request<T1, T2, T3, T4, T5>
    {
        public CGetRecycleBinRq(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5) : base(p1, p2, p3, p4, p5) { }
    }
    public class CGetUserDeviceRq<T1> : Request<T1>
    {
        public CGetUserDeviceRq(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// CKeyConditions is declared four times, with one to four type arguments. C# tells these apart
    /// by the number of type arguments, so the number of values given at the call site decides
    /// which class, and which Request base, is used.
    /// </summary>
    public class CKeyConditions<T1> : Request<T1>
    {
        public CKeyConditions(T1 p1) : base(p1) { }
    }
    public class CKeyConditions<T1, T2> : Request<T1, T2>
    {
        public CKeyConditions(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CKeyConditions<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CKeyConditions(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class CKeyConditions<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CKeyConditions(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    public class CMarkCopiedRq<T1> : Request<T1>
    {
        public CMarkCopiedRq(T1 p1) : base(p1) { }
    }
    public class CMoveFolderAndFileRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CMoveFolderAndFileRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class COnetimeShareRq<T1, T2> : Request<T1, T2>
    {
        public COnetimeShareRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CPhotoListRq<T1> : Request<T1>
    {
        public CPhotoListRq(T1 p1) : base(p1) { }
    }
    public class CPhotoSearchRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CPhotoSearchRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    /// <summary>
    /// CRenameFileRq and CRenameFolderRq are both three-value requests. Their instances have the
    /// same fields and differ only in type.
    /// </summary>
    public class CRenameFileRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CRenameFileRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class CRenameFolderRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CRenameFolderRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class CRmFileRq<T1> : Request<T1>
    {
        public CRmFileRq(T1 p1) : base(p1) { }
    }
    public class CRmFolderRq<T1> : Request<T1>
    {
        public CRmFolderRq(T1 p1) : base(p1) { }
    }
    public class CSearchKeyGroupRmRq<T1> : Request<T1>
    {
        public CSearchKeyGroupRmRq(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// Declared with two and with three values, told apart by the number of type arguments, as with
    /// CKeyConditions.
    /// </summary>
    public class CSearchKeyGroupRq<T1, T2> : Request<T1, T2>
    {
        public CSearchKeyGroupRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CSearchKeyGroupRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CSearchKeyGroupRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    /// <summary>
    /// Also declared with two and with three values.
    /// </summary>
    public class CSearchKeyLovRq<T1, T2> : Request<T1, T2>
    {
        public CSearchKeyLovRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CSearchKeyLovRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CSearchKeyLovRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class CSearchKeyLovUpdRq<T1, T2> : Request<T1, T2>
    {
        public CSearchKeyLovUpdRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CSearchKeyRmRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CSearchKeyRmRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    /// <summary>
    /// Declared with two and with four values; there is no three-value CSearchKeyRq.
    /// </summary>
    public class CSearchKeyRq<T1, T2> : Request<T1, T2>
    {
        public CSearchKeyRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CSearchKeyRq<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CSearchKeyRq(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    public class CSetArchOnFileRq<T1, T2> : Request<T1, T2>
    {
        public CSetArchOnFileRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CSetSysGroupParaRq<T1, T2> : Request<T1, T2>
    {
        public CSetSysGroupParaRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CShareExternalRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CShareExternalRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    public class CShareFileExternalRq<T1, T2, T3> : Request<T1, T2, T3>
    {
        public CShareFileExternalRq(T1 p1, T2 p2, T3 p3) : base(p1, p2, p3) { }
    }
    /// <summary>
    /// Two values. The base constructor assigns p1 and p2, and this subclass adds no code of its
    /// own.
    /// </summary>
    public class CUpdateFileKeyIndexListRq<T1, T2> : Request<T1, T2>
    {
        public CUpdateFileKeyIndexListRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CUpdateKeywordsMatrixRq<T1, T2> : Request<T1, T2>
    {
        public CUpdateKeywordsMatrixRq(T1 p1, T2 p2) : base(p1, p2) { }
    }
    public class CUserDeviceUpdateRq<T1> : Request<T1>
    {
        public CUserDeviceUpdateRq(T1 p1) : base(p1) { }
    }
    public class CUserForInvitationGetRq<T1> : Request<T1>
    {
        public CUserForInvitationGetRq(T1 p1) : base(p1) { }
    }
    public class CUserPublicRegistrationConfirmRq<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CUserPublicRegistrationConfirmRq(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    public class CUserPublicRegistrationVerifyRq<T1, T2, T3, T4> : Request<T1, T2, T3, T4>
    {
        public CUserPublicRegistrationVerifyRq(T1 p1, T2 p2, T3 p3, T4 p4) : base(p1, p2, p3, p4) { }
    }
    /// <summary>
    /// A one-value request whose fields and constructor come unchanged from Request&lt;T1&gt;; only
    /// its type name differs.
    /// </summary>
    public class CWCF3Request<T1> : Request<T1>
    {
        public CWCF3Request(T1 p1) : base(p1) { }
    }
    public class UpdateDomainInfo<T1> : Request<T1>
    {
        public UpdateDomainInfo(T1 p1) : base(p1) { }
    }
    public class UpdateDomainSetting<T1> : Request<T1>
    {
        public UpdateDomainSetting(T1 p1) : base(p1) { }
    }
    /// <summary>
    /// Like UpdateDomainInfo and UpdateDomainSetting, this class lacks the Rq suffix but is built
    /// the same way as the rest.
    /// </summary>
    public class WCF2Request<T1> : Request<T1>
    {
        public WCF2Request(T1 p1) : base(p1) { }
    }
}
