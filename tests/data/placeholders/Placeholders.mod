MODULE Placeholders
  VAR num total := 0;
  PERS bool done := FALSE;
  VAR dionum sig := 0;

  PROC main()
    SetDataVal "total", <EXP>;
    MoveL <EXP>, v1000, z50, tool0;
    sig := <EXP>;
    done := <EXP>;
  ENDPROC
ENDMODULE
