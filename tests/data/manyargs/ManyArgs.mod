MODULE ManyArgs
  PROC main()
    other;
  ENDPROC

  PROC other()
  ENDPROC

  PROC wide(num a, num b, num c, num d, num e, num f, num g, num h, num i)
  ENDPROC
ENDMODULE
