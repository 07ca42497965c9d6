/*
 * Holds plain data records for clubs and club members. ClubInfo has field defaults for a club with
 * no data yet, a check of whether the club is the signed-in user's own, and a field-by-field
 * Clone.
 */
using Cirrious.CrossCore;
using EvdaFen.Data;
using SellaZo.Services;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

public class ClubMemberInfo
{
    public string Id;

    public string Name;

    public string ProfilePic;

    public DateTime LastLogIn;

    public List<int> Outfit;
}
public class ClubInfo : LambdaJsonConverter
{


    /// <summary>
    /// Compared live against the signed-in user's profile on each read, so the result changes when
    /// that profile's club_id changes.
    /// </summary>
    public bool IsMyClub 
    {
        get
        {
            return DynamoDBService.MyUserProfile.club_id==ClubId;
        }    
    }
    /// <summary>
    /// The defaults describe an empty club: id "none", placeholder "0" text, a maximum of 20
    /// members and DateTime.MinValue dates.
    /// </summary>
    public string ClubId = "none";

    public string ClubDisplayName = "0";

    public string ClubDescription = "0";

    public bool CancelJoinClub;

    public string ClubMember = "0";

    public string ClubMaxMember = "20";

    public string ClubPoint = "0";

    public string[] ClubIcons = new string[]
    {
        "0"
    };

    public DateTime CreateDate = DateTime.MinValue;

    public DateTime UpdateTime = DateTime.MinValue;

    /// <summary>
    /// CancelJoinClub is not copied, so the copy gets false. ClubIcons is the same array instance,
    /// so changing its elements affects both objects.
    /// </summary>
    public ClubInfo Clone()
    {
        return new ClubInfo
        {
            ClubId = ClubId,
            ClubDisplayName = ClubDisplayName,
            ClubDescription = ClubDescription,
            ClubMember = ClubMember,
            ClubMaxMember = ClubMaxMember,
            ClubPoint = ClubPoint,
            ClubIcons = ClubIcons,
            CreateDate = CreateDate,
            UpdateTime = UpdateTime
        };
    }
}
