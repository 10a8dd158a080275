/*
 * Bird-type roulette: a highlight steps around six sprites every 0.05 s until the player clicks.
 * The chosen sprite then blinks five times, and its position becomes the score passed to End. Upr
 * forwards to upr, so the phase can change without reinstalling the controller slot.
 */
using UnityEngine;
using System;

public sealed class RouQt : QMr.Ctl.QTE
{
  [SerializeField]
  private GameObject BG;
  
  /// <summary>
  /// Doubles as the first-St flag and the blink phase flag. EnAnm leaves it false at the end, so
  /// later St calls skip the setup.
  /// </summary>
  private bool      fst;
  private int       NID;
  private Color  origin;
  private Color selColor;

  private UISprite[]USp;
  private QMr.Ctl.QTE.Tmr spacing;
  
  protected override void Awk()
  {
    ID            = E_SummonType.Bird;
    this.fst      = true;
  }
  
  protected override void St() 
  {
    if( fst )
    {
      this.USp    = new UISprite[ 6 ];
      
      Transform _trn = this.BG.transform;
      
      for( int i = 0 ; i < 6 ; i++ ) USp[ i ] = _trn.GetChild( i ).GetComponent< UISprite >();
      
      // Slot 1's color is taken as normal and slot 0's as highlighted, so the scene must author
      // them that way.
      origin      = USp[ 1 ].color;
      selColor    = USp[ 0 ].color;
    }
    else for( int i = 0 ; i < 6 ; i++ ) USp[ i ].color = origin;

    USp[ 0 ].color = selColor;
    BG.SetActive( true );
    
    this.NID       = UnityEngine.Random.Range( 0, this.USp.Length );
    this.tm        = new QMr.Ctl.QTE.Tmr( 0.05f );
    this.upr       = new QMr.Upr( RnAnm );
    
    StUpr( new QMr.Upr( Upr ) );
  }
  
  private void Upr()
  {
    upr();
  }
  
  private void RnAnm()
  {
    if( Input.GetMouseButtonDown( 0 ) )
    {
      this.spacing   = new QMr.Ctl.QTE.Tmr( 0.3f );
      this.tm        = new QMr.Ctl.QTE.Tmr( 0.1f );

      for( int i = 0 ; i < 6 ; i++ ) USp[ i ].color = i.Equals( this.NID )? this.selColor: Color.gray; 
      this.upr = new QMr.Upr( this.EnAnm );
      
    }
    else if( this.tm.Rch )
    {
      this.USp[ this.NID ].color = this.origin;
      this.NID = ( this.NID + 1 ) % 6;
      this.USp[ this.NID ].color = this.selColor;
      this.tm = new QMr.Ctl.QTE.Tmr( 0.05f );
    }
  }
    
  private void EnAnm()
  {
    if( this.fst )
    {
      // Dim half: the factor falls from 1.8 to 0.8 over 0.1 s, then holds until spacing ends.
      // Alpha is reset because Color multiplication scales it too.
      Color _col = this.selColor * ( this.tm.l2O + 0.8f );
      _col.a = 1.0f;
      this.USp[ this.NID ].color = _col;
      
      if( this.spacing.Rch )
      {
        this.spacing = new QMr.Ctl.QTE.Tmr( 0.1f );
        this.tm      = new QMr.Ctl.QTE.Tmr( 0.1f );
        this.fst = false;
      }
    }
    else
    {
      Color _col = this.selColor * ( this.tm.O2l + 0.8f );
      _col.a = 1.0f;
      this.USp[ this.NID ].color = _col;

      if( this.tm.Rch )
      {
        this.sco++;
        if( this.sco >= 5 )
        {
          // Score by slot: 0→6, 1→2, 2→3, 3→1, 4→4, 5→7.
          this.sco = NID == 0 ? 6 : NID == 1 || NID == 2 ? NID + 1 : NID == 3 ? 1 : NID == 4 ? 4 : 7;
          BG.SetActive( false );
          End();
        }
        else
        {
          this.spacing = new QMr.Ctl.QTE.Tmr( 0.3f );
          this.tm      = new QMr.Ctl.QTE.Tmr( 0.1f );
          this.fst = true;
        }
      }
    }
  }
}
